using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace IxreLio
{
    public class Symm
    {
        public static string Encrypt(string PlainText, string Password,string Salt, string HashAlgorithm, int PasswordIterations,string InitialVector, int KeySize)
        {
            string strEncryptedText = "";
            AesCryptoServiceProvider objSymmetricKey = null;
            ICryptoTransform objEncryptor = null;
            MemoryStream objMemory = null; 
            CryptoStream objEncStream = null;

            try
            {
                // Convert strings into byte arrays.
                // Let us assume that strings only contain ASCII codes.
                // If strings include Unicode characters, use Unicode, UTF7, or UTF8 
                // encoding.
                byte[] baInitialVector = Encoding.ASCII.GetBytes(InitialVector);
                byte[] baSalt = Encoding.ASCII.GetBytes(Salt);

                // Convert our plaintext into a byte array.
                // Let us assume that plaintext contains UTF8-encoded characters.
                byte[] bPlainText = Encoding.UTF8.GetBytes(PlainText);

                // First, we must create a password, from which the key will be 
                // derived. This password will be generated from the specified 
                // passphrase and salt value. The password will be created using
                // the specified hash algorithm. Password creation can be done in
                // several iterations.
                PasswordDeriveBytes objPassword = new PasswordDeriveBytes(Password, baSalt, HashAlgorithm, PasswordIterations);

                // Use the password to generate pseudo-random bytes for the encryption
                // key. Specify the size of the key in bytes (instead of bits).
                byte[] byteSymmetricKey = objPassword.GetBytes(KeySize / 8);
                // Create uninitialized AES encryption object.
                objSymmetricKey = new System.Security.Cryptography.AesCryptoServiceProvider();
                objSymmetricKey.Mode = CipherMode.CBC;
                // It is reasonable to set encryption mode to Cipher Block Chaining
                // (CBC). Use default options for other symmetric key parameters.

                // Generate encryptor from the existing key bytes and initialization 
                // vector. Key size will be defined based on the number of the key 
                // bytes.
                objEncryptor = objSymmetricKey.CreateEncryptor(byteSymmetricKey, baInitialVector);

                // Define memory stream which will be used to hold encrypted data.
                 objMemory = new MemoryStream();
                // Define cryptographic stream (always use Write mode for encryption).
                objEncStream = new CryptoStream(objMemory,
                                                objEncryptor,
                                                CryptoStreamMode.Write);
                // Start encrypting.
                objEncStream.Write(bPlainText, 0, bPlainText.Length);

                // Finish encrypting.
                objEncStream.FlushFinalBlock();

                // Convert our encrypted data from a memory stream into a byte array.
                byte[] byteCipherText = objMemory.ToArray();

                // Close both streams.
                objMemory.Close();
                objEncStream.Close();

                // Convert encrypted data into a base64-encoded string.
                strEncryptedText = Convert.ToBase64String(byteCipherText);
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (objEncryptor != null)
                {
                    objEncryptor.Dispose();
                }
                if (objSymmetricKey != null)
                {
                    objSymmetricKey.Dispose();
                }
                objSymmetricKey = null;
                objEncryptor = null;
                objMemory = null;
                objEncStream = null;
            }
            // Return encrypted string.
            return strEncryptedText;
        }

        public static string Decrypt(string CipherText, string Password,
            string Salt,string HashAlgorithm, int PasswordIterations,
            string InitialVector, int KeySize)
        {
            string strPlainText = "";
            AesCryptoServiceProvider objSymmetricKey = null;
            ICryptoTransform  objDecryptor = null;
            MemoryStream objMemory = null;
            CryptoStream objDecStream = null;

            try
            {
                // Convert strings defining encryption key characteristics into byte
                // arrays. Let us assume that strings only contain ASCII codes.
                // If strings include Unicode characters, use Unicode, UTF7, or UTF8
                // encodings.
                byte[] baInitialVector = Encoding.ASCII.GetBytes(InitialVector);
                byte[] baSalt = Encoding.ASCII.GetBytes(Salt);

                // Convert our ciphertext into a byte array.
                byte[] baCipherText = System.Convert.FromBase64String(CipherText);

                // First, we must create a password, from which the key will be 
                // derived. This password will be generated from the specified 
                // passphrase and salt value. The password will be created using
                // the specified hash algorithm. Password creation can be done in
                // several iterations.
                PasswordDeriveBytes objPassword = new PasswordDeriveBytes(Password, baSalt, HashAlgorithm, PasswordIterations);
                // Use the password to generate pseudo-random bytes for the encryption
                // key. Specify the size of the key in bytes (instead of bits).
                byte[] byteSymmetricKey = objPassword.GetBytes(KeySize / 8);

                // Create uninitialized AES encryption object.
                objSymmetricKey = new System.Security.Cryptography.AesCryptoServiceProvider();
                objSymmetricKey.Mode = CipherMode.CBC;
                // It is reasonable to set encryption mode to Cipher Block Chaining
                // (CBC). Use default options for other symmetric key parameters.

                // Generate decryptor from the existing key bytes and initialization 
                // vector. Key size will be defined based on the number of the key 
                // bytes.
                objDecryptor = objSymmetricKey.CreateDecryptor(byteSymmetricKey, baInitialVector);

                // Define memory stream which will be used to hold encrypted data.
               objMemory = new MemoryStream(baCipherText);

                // Define cryptographic stream (always use Read mode for decryption).
                objDecStream = new CryptoStream(objMemory, objDecryptor, CryptoStreamMode.Read);

                // Since at this point we don't know what the size of decrypted data
                // will be, allocate the buffer long enough to hold ciphertext;
                // plaintext is never longer than ciphertext.
                byte[] byteBuffer = new byte[baCipherText.Length];

                // Start decrypting.
                int DecryptedCount = objDecStream.Read(byteBuffer, 0, byteBuffer.Length);

                // Close both streams.
                objMemory.Close();
                objDecStream.Close();

                // Convert decrypted data into a string. 
                // Let us assume that the original plaintext string was UTF8-encoded.
                strPlainText = Encoding.UTF8.GetString(byteBuffer, 0, DecryptedCount);

                byteBuffer = null;
            }
            catch (Exception ex)
            {
                throw ex;                
            }
            finally
            {
                 if (objDecryptor != null)
                 {
                     objDecryptor.Dispose();
                 }
                 if (objSymmetricKey != null)
                 {
                     objSymmetricKey.Dispose();
                 }
                 objSymmetricKey = null;
                 objDecryptor = null;
                 objMemory = null;
                 objDecStream = null;
            }

            // Return decrypted string.   
            return strPlainText;
        }

        public static string Encrypt(string PlainText, string Password)
        {
            try
            {
                // Case is not important
                string Salt = SimpleHash.ComputeHash(Password.ToUpper(), "SHA512", false);

                //Initial Vector should be of length 16 with chars in Ascii code
                // Case is important
                string strInitialVector = SimpleHash.ComputeHash(Password.ToLower(), "SHA512", false);
                strInitialVector = strInitialVector.Substring(0, 16);

                return Symm.Encrypt(PlainText, Password,Salt, "SHA1", 200, strInitialVector, 256);
            }
            catch (Exception)
            {
                throw;
            }
            
        }
        public static bool Decrypt(string CipherText, string Password, out string strPlainText)
        {
            bool bSuccess = false;
            strPlainText = "";
            try
            {
                // Case is not important
                string Salt = SimpleHash.ComputeHash(Password.ToUpper(), "SHA512", false);

                //Initial Vector should be of length 16 with chars in Ascii code
                // Case is important
                string strInitialVector = SimpleHash.ComputeHash(Password.ToLower(), "SHA512", false);
                strInitialVector = strInitialVector.Substring(0, 16);

                strPlainText = Symm.Decrypt(CipherText, Password, Salt, "SHA1", 200, strInitialVector, 256);
                bSuccess = true;
            }
            catch (Exception)
            {
                bSuccess = false;
            }
            return bSuccess;
        }
        public static string fnGetDynamicPassword()
        {
            int iDay, iMonth, iYear;
            double dPasswordPart1, dPasswordPart2, dPasswordPart3;
            string strDynamicPassword;
            iDay = DateTime.Today.Day;
            iMonth = DateTime.Today.Month;
            iYear = DateTime.Today.Year;
            dPasswordPart1 = iDay * 3134 / 22 + (iYear + 786) + iMonth * iYear;
            dPasswordPart2 = iYear * 3134 / 22 + (iDay + 786) + iDay * iYear;
            dPasswordPart3 = iYear * 3134 / 22 + (iDay + 786) + iYear * iYear;
            strDynamicPassword = dPasswordPart1.ToString() + dPasswordPart2.ToString() + dPasswordPart3.ToString();
            return strDynamicPassword;

        }
    }
}
