/*
 * Encrypts ASCII text with Rijndael in CBC mode with PKCS7 padding and a 256-bit block. Both the
 * key and the IV are taken as Base64, and the ciphertext is returned as Base64.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
namespace Prinotix.SweepProfile
{
    public static class Crypto
    {
        public static string Encrypt(string inputText, string password, string shopId)
        {
            string str = inputText;
            RijndaelManaged rijndaelManaged = new RijndaelManaged();
            rijndaelManaged.Padding = PaddingMode.PKCS7;
            rijndaelManaged.Mode = CipherMode.CBC;
            rijndaelManaged.KeySize = 256;
            rijndaelManaged.BlockSize = 256;
            // password decodes to the key and shopId to the IV. The IV must be 32 bytes to match
            // BlockSize 256, and the key must be a legal Rijndael length, or CreateEncryptor
            // throws.
            byte[] bytes1 = Convert.FromBase64String(password);
            byte[] bytes2 = Convert.FromBase64String(shopId);
            ICryptoTransform encryptor = rijndaelManaged.CreateEncryptor(bytes1, bytes2);
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, encryptor, CryptoStreamMode.Write);
            byte[] bytes3 = Encoding.ASCII.GetBytes(str);
            cryptoStream.Write(bytes3, 0, bytes3.Length);
            // Writes the padded last block; without this call, the output would lack it.
            cryptoStream.FlushFinalBlock();
            return Convert.ToBase64String(memoryStream.ToArray());
        }
    }
}
