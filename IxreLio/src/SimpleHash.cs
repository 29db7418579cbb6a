using System;
using System.Security.Cryptography;
using System.Text;

namespace IxreLio
{
    public class SimpleHash
    {
        /// <summary>
        /// Hashes the UTF-8 text with the named algorithm, e.g. "SHA512", and returns it in Base64.
        /// With bUseSalt a random 8-byte salt is hashed behind the text and appended to the hash,
        /// so every call differs; without it the same text always gives the same string, which
        /// Symm and SymmIOS_Sens need to derive their keys.
        /// </summary>
        public static string ComputeHash(string strPlainText, string strHashAlgorithm, bool bUseSalt)
        {
            byte[] baSalt = new byte[0];
            if (bUseSalt)
            {
                baSalt = new byte[8];
                using (RNGCryptoServiceProvider objRandom = new RNGCryptoServiceProvider())
                {
                    objRandom.GetBytes(baSalt);
                }
            }
            byte[] baText = Encoding.UTF8.GetBytes(strPlainText);
            byte[] baInput = new byte[baText.Length + baSalt.Length];
            baText.CopyTo(baInput, 0);
            baSalt.CopyTo(baInput, baText.Length);

            using (HashAlgorithm objHash = HashAlgorithm.Create(strHashAlgorithm))
            {
                byte[] baHash = objHash.ComputeHash(baInput);
                byte[] baResult = new byte[baHash.Length + baSalt.Length];
                baHash.CopyTo(baResult, 0);
                baSalt.CopyTo(baResult, baHash.Length);
                return Convert.ToBase64String(baResult);
            }
        }
    }
}
