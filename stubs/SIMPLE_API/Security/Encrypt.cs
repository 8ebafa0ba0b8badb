// Stand-in for SIMPLE_API.Security.Encrypt, written for this project: AES text encryption with a key derived from a secret.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SIMPLE_API.Security.Encrypt
{
    public static class RijndaelEncripter
    {
        private static readonly byte[] Sal = Encoding.ASCII.GetBytes("SIMPLE_API.stand-in.salt");

        /// <summary>AES-256-CBC; the result is base64 of a random IV followed by the cipher text.</summary>
        public static string EncryptStringAES(string plainText, string sharedSecret)
        {
            if (plainText == null) throw new ArgumentNullException(nameof(plainText));
            if (string.IsNullOrEmpty(sharedSecret)) throw new ArgumentNullException(nameof(sharedSecret));
            using (var aes = Crear(sharedSecret))
            {
                aes.GenerateIV();
                using (var ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] datos = Encoding.UTF8.GetBytes(plainText);
                        cs.Write(datos, 0, datos.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        /// <summary>Reverses EncryptStringAES; throws when the text or the secret is wrong.</summary>
        public static string DecryptStringAES(string cipherText, string sharedSecret)
        {
            if (string.IsNullOrEmpty(cipherText)) throw new ArgumentNullException(nameof(cipherText));
            if (string.IsNullOrEmpty(sharedSecret)) throw new ArgumentNullException(nameof(sharedSecret));
            byte[] todo = Convert.FromBase64String(cipherText.Trim());
            using (var aes = Crear(sharedSecret))
            {
                if (todo.Length < 32) throw new CryptographicException("Texto cifrado no valido.");
                byte[] iv = new byte[16];
                Array.Copy(todo, iv, 16);
                aes.IV = iv;
                using (var dec = aes.CreateDecryptor())
                {
                    byte[] plano = dec.TransformFinalBlock(todo, 16, todo.Length - 16);
                    return Encoding.UTF8.GetString(plano);
                }
            }
        }

        private static Aes Crear(string secreto)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (var kdf = new Rfc2898DeriveBytes(secreto, Sal, 1000))
                aes.Key = kdf.GetBytes(32);
            return aes;
        }
    }

    /// <summary>Encrypts short values (the company database's server and password) with a fixed secret.</summary>
    public static class Encrypter
    {
        private const string Secreto = "SIMPLE_API stand-in: clave fija de Encrypter";

        public static string Cifrar(string texto) => RijndaelEncripter.EncryptStringAES(texto, Secreto);

        public static string Descifrar(string texto) => RijndaelEncripter.DecryptStringAES(texto, Secreto);
    }
}
