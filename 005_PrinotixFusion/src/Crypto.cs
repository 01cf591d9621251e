/*
 * Encrypts ASCII text with Rijndael in CBC mode and returns it as Base64, and produces MD5 digests
 * as lowercase hex strings. Every MD5 overload ends in the byte-array overload. The file overloads
 * open a read-only stream that others may still read and write. The stream and string overloads
 * turn their input into bytes. A missing file, null input or an empty string yields null instead
 * of a digest.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Prinotix.Fusion
{

	public static class Crypto
	{
		/// <summary>
		/// The first argument is decoded as the cipher key and the second as the IV. With BlockSize
		/// at 256 bits the IV must decode to 32 bytes. PKCS7 pads to whole 32-byte blocks, so 40
		/// ASCII characters encrypt to 64 bytes before Base64.
		/// </summary>
		public static string Encrypt(string inputText, string password, string shopId)
		{
			string plainText = inputText;

			RijndaelManaged RijndaelCipher = new RijndaelManaged();
			RijndaelCipher.Padding = PaddingMode.PKCS7;
			RijndaelCipher.Mode = CipherMode.CBC;
			RijndaelCipher.KeySize = 0x100;
			RijndaelCipher.BlockSize = 0x100;
			byte[] pwdBytes = Convert.FromBase64String(password);
			byte[] keyBytes = Convert.FromBase64String(shopId);

			ICryptoTransform encryptor = RijndaelCipher.CreateEncryptor(pwdBytes, keyBytes);

			MemoryStream memoryStream = new MemoryStream();
			CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
			byte[] plainTextBytes = Encoding.ASCII.GetBytes(plainText);
			cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
			cryptoStream.FlushFinalBlock();

			byte[] cipherBytes = memoryStream.ToArray();

			return Convert.ToBase64String(cipherBytes);
		}

    
    
    /// <summary>
    /// Get the MD5 hash from file
    /// </summary>
    public static string GetMD5HashFromFile(string fileName)
    {
      
      if (!File.Exists(fileName))
        return null;

      using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
      {
        return GetMD5Hash(fs);
      }
    }
    
    /// <summary>
    /// Read up to 'maxBytesRead' bytes from file starting at 'offset' and calc MD5 hash
    /// </summary>
    public static string GetMD5HashFromFile(string fileName, int maxBytesRead, int offset, out long fileSize)
    {
      // fileSize is zeroed first so the out value is defined when the file is absent.
      fileSize = 0;
      if (!File.Exists(fileName))
        return null;

      using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
      {
        fileSize = fs.Length;
        // If the window runs past the end, the whole file is hashed from the start instead. For a
        // 100-byte file, maxBytesRead 64 and offset 50 give 114 > 100, so all 100 bytes from
        // offset 0 are hashed.
        if (maxBytesRead + offset > fileSize)
        {
          maxBytesRead = (int)fileSize;
          offset = 0;
        }
        byte[] bytes = new byte[maxBytesRead];
        fs.Seek(offset, SeekOrigin.Begin);
        fs.Read(bytes, 0, maxBytesRead);
        return GetMD5Hash(bytes);
      }
    }

    public static string GetMD5Hash(Stream input)
    {
      if (input == null)
        return null;
      
      // The buffer is sized to the full stream length and filled from the current position. The
      // file overload passes a newly opened stream at position 0.
      byte[] bytes = new byte[input.Length];
      input.Read(bytes, 0, (int)input.Length);
      return GetMD5Hash(bytes);
    }


    public static string GetMD5Hash(string input)
    {
      if (string.IsNullOrEmpty(input))
        return null;

      byte[] bytes = Encoding.ASCII.GetBytes(input);
      return GetMD5Hash(bytes);
    }
    
    public static string GetMD5Hash(byte[] bytes)
    {
      if (bytes == null)
        return null;

      StringBuilder sb = new StringBuilder();
      using (MD5 md5Hash = new MD5CryptoServiceProvider())
      {
        byte[] arr = md5Hash.ComputeHash(bytes);

        foreach (byte t in arr)
        {
          // x2 writes each byte as two lowercase hex digits, so 10 becomes 0a and a digest is 32
          // characters.
          sb.Append(t.ToString("x2"));
        }
      }
      return sb.ToString();
    }
  }
}
