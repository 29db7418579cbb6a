/*
 * Encrypts and decrypts strings (as Base64), byte arrays and file streams with AES-256 in CBC mode
 * with PKCS7 padding. GetProvider derives both the key and the IV from the passphrase, so the same
 * passphrase rebuilds an identical provider on both sides and only ciphertext needs to be stored.
 * The decrypt methods and the stream encrypt method catch exceptions and return false, while the
 * string and byte-array encrypt methods let exceptions propagate. The stream variants work in
 * 1024-byte chunks and advance the caller's ref progress counter, capped at 80 for encryption and
 * 100 for decryption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using IxreLio;
using System.Windows.Forms;

namespace IxreLio
{
    public class SymmIOS_Sens
    {
        /// <summary>
        /// Encodes the text as UTF-8, encrypts it and returns the ciphertext as Base64.
        /// </summary>
        public static string Encrypt_Sens(string plainSourceStringToEncrypt,
                                               string passPhrase)
        {
            using (AesCryptoServiceProvider provider = GetProvider(passPhrase))
            {
                byte[] plainSourceStringBytesToEncrypt = Encoding.UTF8.GetBytes(plainSourceStringToEncrypt);
                ICryptoTransform objtransform = provider.CreateEncryptor();
                MemoryStream memoryStreamObject = new MemoryStream();
                CryptoStream cryptoStreamObject = new CryptoStream(memoryStreamObject, objtransform, CryptoStreamMode.Write);
                cryptoStreamObject.Write(plainSourceStringBytesToEncrypt, 0, plainSourceStringBytesToEncrypt.Length);
                // Writes the last padded block; without it, ToArray would miss the final block of
                // ciphertext.
                cryptoStreamObject.FlushFinalBlock();
                byte[] cipherTextBytes = memoryStreamObject.ToArray();
                string base64EncodedCipherText = Convert.ToBase64String(cipherTextBytes);
                return base64EncodedCipherText;
            }
        }

        /// <summary>
        /// Returns false on any failure, such as invalid Base64 or a padding mismatch from a wrong
        /// passphrase, and in that case strPlainText stays an empty string.
        /// </summary>
        public static bool Decrypt_Sens(string base64StringToDecrypt,
                                       string passphrase, out string strPlainText)
        {
            strPlainText = "";
            bool result = true;
            try
            {
                using (AesCryptoServiceProvider provider = GetProvider(passphrase))
                {
                    byte[] base64DecodedStringbytesToDecrypt = Convert.FromBase64String(base64StringToDecrypt);
                    ICryptoTransform objtransform = provider.CreateDecryptor();
                    MemoryStream memoryStreamObject = new MemoryStream(base64DecodedStringbytesToDecrypt, 0, base64DecodedStringbytesToDecrypt.Length);
                    CryptoStream cryptoStreamObject = new CryptoStream(memoryStreamObject, objtransform, CryptoStreamMode.Read);
                    // StreamReader defaults to UTF-8, which matches the encoding used by
                    // Encrypt_Sens.
                    StreamReader objStreamReader = new StreamReader(cryptoStreamObject);
                    strPlainText = objStreamReader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// The key comes from the first 32 characters of a SHA512 hash string of the password. The
        /// IV comes from the first 16 characters of the hash of the lowercased password. When those
        /// characters are single-byte in UTF-8, this yields a 32-byte key and a 16-byte IV,
        /// matching the 256-bit key and 128-bit block sizes.
        /// </summary>
        static AesCryptoServiceProvider GetProvider(string strPassword)
        {
            string strHashedPassword = SimpleHash.ComputeHash(strPassword, "SHA512", false);
            strHashedPassword = strHashedPassword.Substring(0, 32);
            byte[] suggestedKey = Encoding.UTF8.GetBytes(strHashedPassword);

            AesCryptoServiceProvider provider = new AesCryptoServiceProvider();
            provider.BlockSize = 128;
            provider.KeySize = 256;
            provider.Mode = CipherMode.CBC;
            provider.Padding = PaddingMode.PKCS7;

            // Lowercasing applies only to the IV, so passwords that differ only in case share an
            // IV but still get different keys.
            string strIV = SimpleHash.ComputeHash(strPassword.ToLower(), "SHA512", false);
            strIV = strIV.Substring(0, 16);
            provider.IV = Encoding.UTF8.GetBytes(strIV);

            //create a key that will fit the specified provider.
            byte[] correctSizeKey = GetKey(suggestedKey, provider);
            provider.Key = correctSizeKey;

            return provider;
        }

        /// <summary>
        /// Builds a key of the provider's largest legal size by cycling through the suggested
        /// bytes. For AES that size is 256 bits, or 32 bytes, so a 32-byte input is copied
        /// unchanged and a 20-byte input would repeat its first 12 bytes.
        /// </summary>
        static byte[] GetKey(byte[] suggestedKey, SymmetricAlgorithm p)
        {
            byte[] kRaw = suggestedKey;
            List<byte> kList = new List<byte>();

            for (int i = 0; i < p.LegalKeySizes[0].MaxSize; i += 8)
            {
                kList.Add(kRaw[(i / 8) % kRaw.Length]);
            }
            byte[] k = kList.ToArray();
            return k;
        }

        public static byte[] Encrypt_Sens(byte[] sourceBytes, string passPhrase)
        {
            using (AesCryptoServiceProvider provider = GetProvider(passPhrase))
            {
                ICryptoTransform objtransform = provider.CreateEncryptor();
                MemoryStream memoryStreamObject = new MemoryStream();
                CryptoStream cryptoStreamObject = new CryptoStream(memoryStreamObject, objtransform, CryptoStreamMode.Write);
                cryptoStreamObject.Write(sourceBytes, 0, sourceBytes.Length);
                cryptoStreamObject.FlushFinalBlock();
                byte[] cipherTextBytes = memoryStreamObject.ToArray();
                return cipherTextBytes;
            }
        }
        /// <summary>
        /// PKCS7 plaintext is never longer than its ciphertext, so a buffer the size of RawBytes
        /// can hold it. A failed read returns false with an empty array, while an earlier failure
        /// returns false with originalBytes left null.
        /// </summary>
        public static bool Decrypt_Sens(byte[] RawBytes, string passphrase, out byte[] originalBytes)
        {
            bool result = true;
            originalBytes = null;
            try
            {
                using (AesCryptoServiceProvider provider = GetProvider(passphrase))
                {
                    ICryptoTransform objtransform = provider.CreateDecryptor();
                    MemoryStream memoryStreamObject = new MemoryStream(RawBytes, 0, RawBytes.Length);
                    CryptoStream cryptoStreamObject = new CryptoStream(memoryStreamObject, objtransform, CryptoStreamMode.Read);
                    byte[] tempOriginalBytes = new byte[RawBytes.Length];
                    int bytesRead = 0;
                    try
                    {
                        bytesRead = cryptoStreamObject.Read(tempOriginalBytes, 0, RawBytes.Length);
                    }
                    catch (Exception)
                    {
                        result = false;
                        bytesRead = 0;
                    }
                    originalBytes = new byte[bytesRead];
                    Array.Copy(tempOriginalBytes, originalBytes, bytesRead);
                    tempOriginalBytes = null;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Reads objSrc from its current position in 1024-byte chunks and writes them through a
        /// CryptoStream onto objSecuredStream. Closing the reader also closes objSrc. The
        /// CryptoStream is not disposed, so objSecuredStream stays open for the caller.
        /// </summary>
        public static bool Encrypt_Sens(FileStream objSrc, FileStream objSecuredStream, string strPassword, ref int nProgress)
        {
            bool result = true;

            try
            {
                BinaryReader objSrcFileReader = new BinaryReader(objSrc);


                using (AesCryptoServiceProvider provider = GetProvider(strPassword))
                {
                    ICryptoTransform objtransform = provider.CreateEncryptor();
                    CryptoStream cryptoStreamObject = new CryptoStream(objSecuredStream, objtransform, CryptoStreamMode.Write);

                    //pass data to write into secured file.


                    byte[] pbBuffer = objSrcFileReader.ReadBytes(1024);
                    // Progress is planned from the full source length, capped at 80. For example,
                    // 200 KB gives 200 units, so progress rises by 1 every 2nd chunk. A 10 KB file
                    // gives 10 units, so each chunk adds 10 until the cap.
                    long nIncrementCount = objSrc.Length / 1024;
                    int nLoopCount = 1;
                    if (nIncrementCount > 80)
                    {
                        nLoopCount = (int)nIncrementCount / 80;
                    }
                    else
                    {
                        nLoopCount = 100 / Math.Max(1, (int)nIncrementCount);
                        nLoopCount = -nLoopCount;
                    }
                    int m = 0;
                    while (pbBuffer.Length > 0)
                    {
                        cryptoStreamObject.Write(pbBuffer, 0, pbBuffer.Length);
                        pbBuffer = objSrcFileReader.ReadBytes(1024);

                        if (nLoopCount > 0)
                        {
                            if (m % nLoopCount == 0)
                            {
                                nProgress++;
                                if (nProgress > 80)
                                {
                                    nProgress = 80;
                                }
                            }
                        }
                        else
                        {
                            int nloopCounter = -nLoopCount;
                            nProgress = nProgress + nloopCounter;
                            if (nProgress > 80)
                            {
                                nProgress = 80;
                            }
                        }
                        m++;
                    }

                    cryptoStreamObject.FlushFinalBlock();
                    objSrcFileReader.Close();
                }

            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Reads decrypted data in chunks of up to 1024 bytes until Read returns 0, writing each
        /// chunk to objPlainStream. Closing the writer also closes objPlainStream. An exception,
        /// such as a padding mismatch, returns false before that close is reached.
        /// </summary>
        public static bool Decrypt_Sens(System.IO.FileStream objSrc, System.IO.FileStream objPlainStream, string strPassword, ref int nProgress)
        {
            bool result = true;
            try
            {
                BinaryWriter objPlainStreamWriter = new BinaryWriter(objPlainStream);
                using (AesCryptoServiceProvider provider = GetProvider(strPassword))
                {
                    ICryptoTransform objtransform = provider.CreateDecryptor();
                    CryptoStream cryptoStreamObject = new CryptoStream(objSrc, objtransform, CryptoStreamMode.Read);
                    byte[] pbBytes = new byte[1024];
                    int nBytesRead = 1024;
                    // Planned from the ciphertext length, capped at 100. For example, 500 KB gives
                    // 500 units, so progress rises by 1 every 5th read, and the final read that
                    // returns 0 bytes still counts.
                    long nIncrementCount = objSrc.Length / 1024;
                    int nLoopCount = 1;
                    if (nIncrementCount > 100)
                    {
                        nLoopCount = (int)nIncrementCount / 100;
                    }
                    else
                    {
                        nLoopCount = 100 / Math.Max(1, (int)nIncrementCount);
                        nLoopCount = -nLoopCount;
                    }
                    int m = 0;
                    do
                    {
                        nBytesRead = cryptoStreamObject.Read(pbBytes, 0, pbBytes.Length);
                        if (nBytesRead > 0)
                        {
                            objPlainStreamWriter.Write(pbBytes, 0, nBytesRead);
                        }

                        if (nLoopCount > 0)
                        {
                            if (m % nLoopCount == 0)
                            {
                                nProgress++;
                                if (nProgress > 100)
                                {
                                    nProgress = 100;
                                }
                            }
                        }
                        else
                        {
                            int nloopCounter = -nLoopCount;
                            nProgress = nProgress + nloopCounter;
                            if (nProgress > 100)
                            {
                                nProgress = 100;
                            }
                        }
                        m++;
                    } while (nBytesRead > 0);
                    objPlainStreamWriter.Close();
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }


    }
}
