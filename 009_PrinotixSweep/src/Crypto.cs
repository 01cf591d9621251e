/*
 * Produces lowercase hexadecimal MD5 digests of files, streams, strings and byte arrays. Every
 * overload ends in the byte-array version, which writes each of the 16 digest bytes as two hex
 * characters and so returns a 32-character string. The file overloads open the file with
 * FileShare.ReadWrite, so a file that another process has open for writing can still be read. A
 * missing path gives null rather than an exception.
 */
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Prinotix.Sweep
{
    public static class Crypto
    {
        public static string GetMD5HashFromFile(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return null;
            }

            using (var file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return GetMD5Hash(file);
            }
        }

        public static string GetMD5HashFromFile(string fileName, int maxBytesRead, int offset ,out long fileSize)
        {
            fileSize = 0;
            if (!File.Exists(fileName))
            {
                return null;
            }

            using (var file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fileSize = file.Length;

                // If the requested window runs past the end of the file, the whole file is hashed
                // from the start instead. Example: a 100-byte file with maxBytesRead 64 and offset
                // 50 gives 114 > 100, so all 100 bytes are read from offset 0.
                if ((maxBytesRead + offset) > fileSize) 
                {
                    maxBytesRead = (int)fileSize;
                    offset = 0;
                }

                var read = new byte[maxBytesRead];

                file.Seek(offset, SeekOrigin.Begin);
                file.Read(read, 0, maxBytesRead);

                return GetMD5Hash(read);
            }
        }

        public static string GetMD5Hash(Stream input)
        {
            if (input == null) return null;

            // The buffer is sized to the full stream length, and a single Read call fills it from
            // the stream's current position.
            var bytes = new byte[input.Length];
            input.Read(bytes, 0, (int)input.Length);

            return GetMD5Hash(bytes);
        }

        public static string GetMD5Hash(string input)
        {
            // An empty string gives null, not the digest of zero bytes.
            if (string.IsNullOrEmpty(input)) return null;
        
            // Encoding.ASCII turns characters outside the ASCII range into '?', so different
            // non-ASCII strings can produce the same digest.
            return GetMD5Hash(Encoding.ASCII.GetBytes(input));
        }

        public static string GetMD5Hash(byte[] bytes)
        {
            if (bytes == null) return null;
            
            var sBuilder = new StringBuilder();

            using (MD5 md5Hash = new MD5CryptoServiceProvider())
            {
                // Compute the hash.
                var data = md5Hash.ComputeHash(bytes);

                // Loop through each byte of the hashed data 
                // and format each one as a hexadecimal string.
                foreach (byte curr in data)
                {
                    // "x2" writes two lowercase hex digits per byte, with a leading zero where
                    // needed, so 0x0A becomes "0a".
                    sBuilder.Append(curr.ToString("x2"));
                }
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

    }
}
