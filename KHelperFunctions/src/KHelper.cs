using IxreLio;
using Quatefen.CodeBehindNameSpace;

namespace KHelperFunctions
{
    public class KHelper
    {
        /// <summary>
        /// The key that fnSendEmail stores the mail password with; an empty key means this one.
        /// </summary>
        private const string DEFAULT_ENCRYPTION_KEY = "YOUR_ENCRYPTION_KEY";

        public static string Encrypt(string strText, string strKey)
        {
            return Symm.Encrypt(strText, fnGetKey(strKey));
        }

        /// <summary>
        /// Returns "" when the text cannot be decrypted with the key.
        /// </summary>
        public static string Decrypt(string strText, string strKey)
        {
            string strPlainText;
            Symm.Decrypt(strText, fnGetKey(strKey), out strPlainText);
            return strPlainText;
        }

        public static void fnCaptureInfoToLogs(string strInfo, bool bAuditable)
        {
            CodeBehind.fnLogToFile(strInfo, CodeBehind.INFO, "NO SESSION", null, bAuditable);
        }

        private static string fnGetKey(string strKey)
        {
            return string.IsNullOrEmpty(strKey) ? DEFAULT_ENCRYPTION_KEY : strKey;
        }
    }
}
