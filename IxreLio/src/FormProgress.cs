/*
 * Shows a small dialog that RSA-encrypts or RSA-decrypts a whole file on a BackgroundWorker, with
 * a progress bar that tracks the blocks processed. Callers set the transfer properties before the
 * form loads, because Load reads them to set the label text and to fill the ThreadData handed to
 * the worker. DoWork chooses decryption when Mode is 1 and encryption otherwise, and stores 0 or
 * -1 in Result. ProgressChanged moves the bar. When the worker finishes, the bar is set to 100 and
 * the form closes itself; close requests made while the worker is busy are cancelled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.IO;
using ResourceMgr;

namespace IxreLio
{
    public class FormProgress : System.Windows.Forms.Form
    {
        /// <summary>
        /// Created in Load and checked by FormClosing, which refuses to close the form while this
        /// worker is busy.
        /// </summary>
        private System.ComponentModel.BackgroundWorker m_objWorker;

        #region Trasfer Objects

        private string m_strSourceFile;
        public string SourceFile
        {
            get { return m_strSourceFile; }
            set { m_strSourceFile = value; }
        }
        private string m_strDestinationFile;
        public string DestinationFile
        {
            get { return m_strDestinationFile; }
            set { m_strDestinationFile = value; }
        }
        /// <summary>
        /// RSA key in the XML form that FromXmlString accepts; decrypting needs a key that includes
        /// the private parts.
        /// </summary>
        private string m_strKey;
        public string Key
        {
            get { return m_strKey; }
            set { m_strKey = value; }
        }
        /// <summary>
        /// Shown after the label text, and when encrypting it is stored in the header as the
        /// logical file name.
        /// </summary>
        private string m_strMessage;
        public string Message
        {
            get { return m_strMessage; }
            set { m_strMessage = value; }
        }
        /// <summary>
        /// Type 1 selects the restoring label and any other value selects the securing label; when
        /// encrypting, it is also written into the header as a 4-byte int.
        /// </summary>
        private int m_nType;
        public int Type
        {
            get { return m_nType; }
            set { m_nType = value; }
        }
        /// <summary>
        /// 0 on success, -1 when the chosen operation caught an exception; it is assigned on the
        /// worker thread.
        /// </summary>
        private int m_nResult;
        public int Result
        {
            get { return m_nResult; }
            set { m_nResult = value; }
        }
        /// <summary>
        /// Stored as a length-prefixed UTF-8 field in the encrypted file header; decryption reads
        /// that field back but does not use it.
        /// </summary>
        private string m_strEmail;
        public string Email
        {
            get { return m_strEmail; }
            set { m_strEmail = value; }
        }
        /// <summary>
        /// Picks the operation independently of Type: 1 decrypts and any other value encrypts.
        /// </summary>
        private int m_nMode;
        public int Mode
        {
            get { return m_nMode; }
            set { m_nMode = value; }
        }

        /// <summary>
        /// Passed to Utility.fnLogException whenever a worker method catches an exception.
        /// </summary>
        private KEventLogger m_objEventLogger;
        public KEventLogger Logger
        {
            set { m_objEventLogger = value; }
        }

        /// <summary>
        /// Must be set before the form loads, because Load calls it unconditionally for the label
        /// text.
        /// </summary>
        private ResourceMgr.KResourceMgr m_objResourceMgr;
        public ResourceMgr.KResourceMgr ResourceMgr
        {
            set { m_objResourceMgr = value; }
        }
        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label label1;

        public FormProgress()
        {
            InitializeComponent();
        }
        private void FormProgress_Load(object sender, EventArgs e)
        {
            StartPosition = FormStartPosition.CenterScreen;
            label1.Text = label1.Text + ": " + m_strMessage;

            // Replaces the designer text with a resource string chosen by Type, then appends
            // Message.
            if (m_nType == 1)
            {
                label1.Text = m_objResourceMgr.fnGetResourceString("Restoring");
                label1.Text = label1.Text + ": " + m_strMessage;
            }
            else
            {
                label1.Text = m_objResourceMgr.fnGetResourceString("Securing");
                label1.Text = label1.Text + ": " + m_strMessage;
            }
            m_objWorker = new BackgroundWorker();
            m_objWorker.DoWork += new DoWorkEventHandler(m_objWorker_DoWork);
            m_objWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_objWorker_RunWorkerCompleted);
            m_objWorker.ProgressChanged += new ProgressChangedEventHandler(m_objWorker_ProgressChanged);
            m_objWorker.WorkerReportsProgress = true;
            // The worker methods read the file paths, key and email from this argument, but they
            // still read m_strMessage, m_nMode and the logger directly from the form.
            ThreadData threadData = new ThreadData();
            threadData.m_iProgress = 0;
            threadData.m_strDestFile = m_strDestinationFile;
            threadData.m_strSrcFile = m_strSourceFile;
            threadData.m_strKey = m_strKey;
            threadData.m_strEmail = m_strEmail;
            threadData.m_nType = m_nType;
            m_objWorker.RunWorkerAsync(threadData);
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, which here is the UI thread,
        /// so the progress bar can be updated directly.
        /// </summary>
        void m_objWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Forces 100 because the per-block steps can stop short. For example, 3 blocks add 33 each
        /// and reach only 99. Close succeeds here because the worker is no longer busy.
        /// </summary>
        void m_objWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressBar1.Value = 100;
            Close();
        }

        /// <summary>
        /// Runs on a thread-pool thread; the result lands in m_nResult, which the Result property
        /// reads.
        /// </summary>
        void m_objWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (m_nMode == 1)
            {
                m_nResult = fnDecryptFileThread(e.Argument, (BackgroundWorker)sender, e);
            }
            else
            {
                m_nResult = fnEncryptFileThread(e.Argument, (BackgroundWorker)sender, e);
            }
        }

        private int fnDecryptFileThread(object objParam, BackgroundWorker objWorker, DoWorkEventArgs e)
        {
            int nResult = 0;
            ThreadData threadData = (ThreadData)objParam;
            string strSrcFile = threadData.m_strSrcFile;
            string strKey = threadData.m_strKey;
            string strDestFile = threadData.m_strDestFile;
            byte[] pbBuffer = null;
            try
            {
                using (FileStream objSrcFile = new FileStream(strSrcFile, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader objBReader = new BinaryReader(objSrcFile))
                    {
                        // Skips five leading bytes without checking them. The fields after them
                        // are read in the order fnEncryptFileThread writes them: email length and
                        // bytes, file name length and bytes, type int, size int, then the 64-bit
                        // cipher length.
                        objBReader.ReadBytes(5);
                        int nLength = objBReader.ReadInt32();
                        byte[] emailbytes = objBReader.ReadBytes(nLength);
                        nLength = objBReader.ReadInt32();
                        byte[] filebytes = objBReader.ReadBytes(nLength);
                        // This read and the next one consume the type and size fields; their
                        // values are not used.
                        nLength = objBReader.ReadInt32();
                        UTF8Encoding objEncoder = new System.Text.UTF8Encoding();
                        string strFileName = objEncoder.GetString(filebytes);// this can be used if required
                        long lngBufferCount = 0;
                        nLength = objBReader.ReadInt32();
                        lngBufferCount = objBReader.ReadInt64();
                        pbBuffer = new byte[lngBufferCount];
                        // Lengths below int.MaxValue are read with a single ReadBytes call; larger
                        // ones are read one byte at a time into the preallocated array.
                        if (lngBufferCount < int.MaxValue)
                        {
                            pbBuffer = objBReader.ReadBytes((int)lngBufferCount);
                        }
                        else
                        {
                            for (long i = 0; i < lngBufferCount; i++)
                            {
                                pbBuffer[i] = objBReader.ReadByte();
                            }
                        }
                    }
                }
                RSACryptoServiceProvider objRSACSP = new RSACryptoServiceProvider();
                objRSACSP.FromXmlString(strKey);
                byte[] objBuffer = BlockDecrypt(objRSACSP, pbBuffer, objWorker, e);
                File.WriteAllBytes(strDestFile, objBuffer);
                objRSACSP.Dispose();
                objRSACSP = null;
            }
            catch (Exception exp)
            {
                nResult = -1;
                Utility.fnLogException(m_objEventLogger, exp, "fnDecryptFileThread", "");
            }
            return nResult;
        }

        /// <summary>
        /// Cuts the ciphertext into blocks the length of the key modulus and decrypts each one with
        /// PKCS#1 v1.5 padding (false selects that over OAEP). It appends each plaintext piece to a
        /// memory stream. With a 2048-bit key the modulus is 256 bytes, so a 1280-byte ciphertext
        /// gives 5 blocks. Exceptions are logged and null is returned; BlockEncrypt rethrows
        /// instead.
        /// </summary>
        private byte[] BlockDecrypt(RSACryptoServiceProvider RSA, byte[] pbBuffer, BackgroundWorker objWorker, DoWorkEventArgs e)
        {
            byte[] Decoded = null;
            try
            {
                MemoryStream objMemoryStream = new MemoryStream();
                int nProgress = 0;
                int nKeySize = RSA.ExportParameters(false).Modulus.Length;
                int nBufferSize = pbBuffer.Length;
                // Ceiling division: 1280/256 gives 5, while 1300 gives 5 full blocks plus a
                // 20-byte remainder, so 6.
                int nTotalBlocks = nBufferSize % nKeySize == 0 ? nBufferSize / nKeySize : nBufferSize / nKeySize + 1;
                int nActualBufferSize = 0;
                int nLoopCount = 1;
                //calculate loop count
                if (nTotalBlocks > 100)
                {
                    nLoopCount = nTotalBlocks / 100;
                }
                else
                {
                    nLoopCount = 100 / Math.Max(1, nTotalBlocks);
                    nLoopCount = -nLoopCount;
                }
                for (int i = 0; i < nTotalBlocks; i++)
                {
                    // Every block is full-sized except the last, which takes whatever bytes
                    // remain.
                    int nDataLength = i == nTotalBlocks - 1 ? nBufferSize - i * nKeySize : nKeySize;
                    byte[] bufferToDecrypt = new byte[nDataLength];
                    Array.Copy(pbBuffer, i * nKeySize, bufferToDecrypt, 0, nDataLength);
                    byte[] decryptedData = RSA.Decrypt(bufferToDecrypt, false);
                    objMemoryStream.Write(decryptedData, 0, decryptedData.Length);
                    nActualBufferSize += decryptedData.Length;
                    bufferToDecrypt = null;
                    decryptedData = null;
                    if (nLoopCount <= 0)
                    {
                        int nLoopcounter = -nLoopCount;
                        nProgress = nProgress + nLoopcounter;
                        if (nProgress > 100)
                        {
                            nProgress = 100;
                        }
                        objWorker.ReportProgress(nProgress);
                    }
                    else
                    {
                        if (i % nLoopCount == 0)
                        {
                            nProgress++;
                            if (nProgress > 100)
                            {
                                nProgress = 100;
                            }
                            objWorker.ReportProgress(nProgress);
                        }
                    }
                }
                // Copies exactly the decrypted byte count out of the stream, which was rewound so
                // the read starts at the first byte.
                Decoded = new byte[nActualBufferSize];
                objMemoryStream.Seek(0, SeekOrigin.Begin);

                objMemoryStream.Read(Decoded, 0, nActualBufferSize);
            }
            catch (Exception exp)
            {
                Utility.fnLogException(m_objEventLogger, exp, "BlockDecrypt", "");
            }
            return Decoded;
        }

        /// <summary>
        /// Reads the whole source, encrypts it, and only then opens the destination. A failure in
        /// BlockEncrypt therefore returns -1 without creating or truncating the destination file.
        /// The header is the signature bytes, the email and logical name as length-prefixed UTF-8,
        /// the type, a zero size field, then the 64-bit cipher length followed by the cipher.
        /// </summary>
        public int fnEncryptFileThread(object objParam, BackgroundWorker objWorker, DoWorkEventArgs e)
        {
            int nResult = 0;

            try
            {
                ThreadData threadData = (ThreadData)objParam;
                string strSrcFile = threadData.m_strSrcFile;
                string strKey = threadData.m_strKey;
                string strDestFile = threadData.m_strDestFile;
                string strEmail = threadData.m_strEmail;

                RSACryptoServiceProvider objRSACSP = new RSACryptoServiceProvider();
                objRSACSP.FromXmlString(strKey);

                byte[] pbBuffer = File.ReadAllBytes(strSrcFile);
                byte[] objBuffer = BlockEncrypt(objRSACSP, pbBuffer, objWorker, e);


                int nFileSize = 0;      //kept for backward compatibility of the file layout

                using (FileStream objDestFile = new FileStream(strDestFile, FileMode.Create))
                {

                    using (BinaryWriter objBWriter = new BinaryWriter(objDestFile))
                    {
                        //Write Signature
                        UTF8Encoding objEncoder = new System.Text.UTF8Encoding();
                        

                        byte[] signature = objEncoder.GetBytes(Constants.PELNEREN_SECURED_SIGN);
                        objBWriter.Write(signature);

                        //Write User Email Address
                        byte[] emailbytes = objEncoder.GetBytes(strEmail);
                        // The prefix is the UTF-8 byte count, not the string length, because
                        // non-ASCII characters take several bytes and the decryptor reads exactly
                        // this many bytes.
                        int byteCount = objEncoder.GetByteCount(strEmail);
                        objBWriter.Write(byteCount);
                        objBWriter.Write(emailbytes);

                        //Write Logical File Name
                        byte[] filebytes = objEncoder.GetBytes(m_strMessage);
                        int fileByteCount = objEncoder.GetByteCount(m_strMessage);
                        objBWriter.Write(fileByteCount);
                        objBWriter.Write(filebytes);

                        //Write File Type (4 Bytes)
                        objBWriter.Write(threadData.m_nType);

                        //Write File Size (4 Bytes)
                        objBWriter.Write(nFileSize);

                        // Written as a long so that fnDecryptFileThread can read it back with
                        // ReadInt64 before the cipher bytes.
                        objBWriter.Write(objBuffer.LongLength);
                        objBWriter.Write(objBuffer);
                    }
                }
                pbBuffer = null;
                objBuffer = null;
                objRSACSP.Dispose();
                objRSACSP = null;
            }
            catch (Exception exp)
            {
                Utility.fnLogException(m_objEventLogger, exp, "fnEncryptFile", "");
                nResult = -1;
            }

            return nResult;
        }

        /// <summary>
        /// Chunks are the modulus length minus 11 because PKCS#1 v1.5 padding needs at least 11
        /// bytes. Each chunk encrypts to one full modulus-length block, so BlockDecrypt can split
        /// on the modulus. With a 2048-bit key, 1000 input bytes become four 245-byte chunks plus a
        /// 20-byte chunk, producing 1280 output bytes.
        /// </summary>
        private byte[] BlockEncrypt(RSACryptoServiceProvider RSA, byte[] pbBuffer, BackgroundWorker objWorker, DoWorkEventArgs e)
        {
            byte[] EncodedBytes = null;

            try
            {
                MemoryStream objMemoryStream = new MemoryStream();
                int nProgress = 0;
                int nMaxDataLength = RSA.ExportParameters(false).Modulus.Length - 11;
                int nBufferSize = pbBuffer.Length;
                int nParts = nBufferSize % nMaxDataLength == 0 ? nBufferSize / nMaxDataLength : nBufferSize / nMaxDataLength + 1;
                int nActualBufferSize = 0;

                int nLoopCount = 1;
                //calculate loop count
                if (nParts > 100)
                {
                    nLoopCount = nParts / 100;
                }
                else
                {
                    nLoopCount = 100 / Math.Max(1, nParts);
                    nLoopCount = -nLoopCount;
                }
                for (int i = 0; i < nParts; i++)
                {
                    int nDataLength = i == nParts - 1 ? nBufferSize - i * nMaxDataLength : nMaxDataLength;
                    byte[] bufferToEncrypt = new byte[nDataLength];
                    Array.Copy(pbBuffer, i * nMaxDataLength, bufferToEncrypt, 0, nDataLength);
                    byte[] encryptedData = RSA.Encrypt(bufferToEncrypt, false);
                    objMemoryStream.Write(encryptedData, 0, encryptedData.Length);
                    nActualBufferSize += encryptedData.Length;
                    bufferToEncrypt = null;
                    encryptedData = null;
                    if (nLoopCount <= 0)
                    {
                        int nloopCounter = -nLoopCount;
                        nProgress = nProgress + nloopCounter;
                        if (nProgress > 100)
                        {
                            nProgress = 100;
                        }
                        objWorker.ReportProgress(nProgress);
                    }
                    else
                    {
                        if (i % nLoopCount == 0)
                        {
                            nProgress++;
                            if (nProgress > 100)
                            {
                                nProgress = 100;
                            }
                            objWorker.ReportProgress(nProgress);
                        }
                    }
                }
                EncodedBytes = new byte[nActualBufferSize];
                objMemoryStream.Seek(0, SeekOrigin.Begin);

                objMemoryStream.Read(EncodedBytes, 0, nActualBufferSize);
            }
            catch (Exception exp)
            {
                Utility.fnLogException(m_objEventLogger, exp, "BlockEncrypt", "");
                // Rethrows so that fnEncryptFileThread's catch sets -1 before any output file is
                // opened.
                throw;
            }
            return EncodedBytes;
        }

        /// <summary>
        /// Cancels any close while the worker runs, including a close by the user. Once the worker
        /// is idle, the close proceeds and the reference is dropped.
        /// </summary>
        private void FormProgress_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_objWorker != null)
            {
                if (m_objWorker.IsBusy)
                {
                    e.Cancel = true;
                }
                else
                    m_objWorker = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormProgress));
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(21, 54);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(409, 23);
            this.progressBar1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(18, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(52, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Restoring";
            // 
            // FormProgress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(449, 109);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormProgress";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Quatefen - Progress";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormProgress_FormClosing);
            this.Load += new System.EventHandler(this.FormProgress_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
