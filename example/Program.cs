/*
 * A console entry point that dispatches on its first argument. "secure" and "restore" run a
 * FormProgress dialog over a file in mode 0 or 1, "mail" calls KMailer.fnSendEmail, and "log"
 * writes one message through both CodeBehind and SysLogger. Securing passes the public part of an
 * RSA pair taken from a key file, while restoring passes the key file's whole text, so the file
 * fnReadKey wrote, which holds the private parameters, must be given. The exit code is 0 on
 * success, 1 on failure and 2 for an unknown command or a wrong argument count.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using IxreLio;
using KHelperFunctions;
using Quatefen.CodeBehindNameSpace;
using ResourceMgr;
using TalbeTra;

namespace Example
{
    /// <summary>
    /// A console host for the parts, as a program that uses them would call them.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string strCommand = args.Length > 0 ? args[0] : "";
            // Each command checks its argument count exactly, so one argument too many or too few
            // falls through to the usage text and exit code 2.
            if (strCommand == "secure" && args.Length == 5)
            {
                return fnShowProgress(0, args[1], args[2], fnReadKey(args[3]), args[4]);
            }
            if (strCommand == "restore" && args.Length == 4)
            {
                return fnShowProgress(1, args[1], args[2], File.ReadAllText(args[3]), "");
            }
            if (strCommand == "mail" && args.Length == 4)
            {
                bool bResult = KMailer.fnSendEmail(args[1], args[2], args[3], "", "");
                Console.WriteLine("Result: " + bResult);
                return bResult ? 0 : 1;
            }
            if (strCommand == "log" && args.Length == 2)
            {
                SysLogger.fnInitialize();
                CodeBehind.fnLogToFile(args[1]);
                SysLogger.fnLog(args[1], CodeBehind.INFO, "EXAMPLE", null, true);
                return 0;
            }
            Console.WriteLine("usage: Example.exe secure <src> <dest> <keyfile> <email>");
            Console.WriteLine("       Example.exe restore <src> <dest> <keyfile>");
            Console.WriteLine("       Example.exe mail <to> <subject> <body>");
            Console.WriteLine("       Example.exe log <message>");
            return 2;
        }

        /// <summary>
        /// Returns the public part of the key pair in strKeyFile, writing a new pair's private XML
        /// there first when the file does not exist.
        /// </summary>
        private static string fnReadKey(string strKeyFile)
        {
            RSACryptoServiceProvider objRsa = new RSACryptoServiceProvider(2048);
            if (File.Exists(strKeyFile))
            {
                objRsa.FromXmlString(File.ReadAllText(strKeyFile));
            }
            else
            {
                // A new 2048-bit pair is written with its private parameters, which a later
                // restore reads back; the returned string still holds only the public part.
                File.WriteAllText(strKeyFile, objRsa.ToXmlString(true));
            }
            return objRsa.ToXmlString(false);
        }

        private static int fnShowProgress(int nMode, string strSrc, string strDest, string strKey, string strEmail)
        {
            string strBaseDir = AppDomain.CurrentDomain.BaseDirectory;
            KEventLogger objLogger = new KEventLogger(Path.Combine(strBaseDir, "Example.log"));
            objLogger.FileSizeInKb = 1024;
            objLogger.NoOfBackups = 5;

            FormProgress objForm = new FormProgress();
            objForm.Mode = nMode;
            // Type is set to the mode here, so the secured file's header records 0; the tests pass
            // other values, such as 7, and read them back from the header.
            objForm.Type = nMode;
            objForm.Key = strKey;
            objForm.SourceFile = strSrc;
            objForm.DestinationFile = strDest;
            objForm.Email = strEmail;
            // The label names the plain file: the source when securing and the destination when
            // restoring.
            objForm.Message = Path.GetFileName(nMode == 0 ? strSrc : strDest);
            objForm.ResourceMgr = new KResourceMgr("Example", CultureInfo.CurrentUICulture.Name, Path.Combine(strBaseDir, "Resources"));
            objForm.Logger = objLogger;
            // ShowDialog blocks until the dialog closes, so the logger is disposed only after the
            // form's run has ended.
            objForm.ShowDialog();
            objLogger.Dispose();

            Console.WriteLine("Result: " + objForm.Result);
            return objForm.Result == 0 ? 0 : 1;
        }
    }
}
