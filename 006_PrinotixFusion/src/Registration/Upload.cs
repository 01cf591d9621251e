/*
 * Builds a multipart/form-data POST request by hand and returns the whole response body as bytes.
 * It writes each form field from the NameValueCollection first, then the contents of each file,
 * then the closing delimiter. When no files are given, it returns an empty array and never
 * contacts the address.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace Prinotix.Fusion.Registration
{
    public static class Upload
    {
        /// <summary>
        /// Upload file(s) to web page with name value collection.
        /// </summary>
        /// <param name="address">url</param>
        /// <param name="values">value</param>
        /// <param name="files">files write full file path!!!</param>
        /// <returns>byte[] server response</returns>
        /// <example>
        /// string file = System.IO.Path.Combine("%PATH_TO_YOUR_FILE%", "uploadfile.txt");
        /// UploadFiles("http://google.com", new NameValueCollection(), file);
        /// </example>
        public static byte[] UploadFiles(string address, NameValueCollection values, params string[] files)
        {
            // return if no file specified
            if (files == null || files.Length == 0)
                return new byte[0];

            //1. WebRequest
            var request = WebRequest.Create(address);
            request.Method = "POST";
            // The boundary is the current tick count written in hex. The header carries it bare,
            // and the reassignment below adds the two leading dashes that each part delimiter in
            // the body needs.
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            boundary = "--" + boundary;

            // Everything written to this stream becomes the request body, and disposing it ends
            // the body before the response is requested.
            using (var requestStream = request.GetRequestStream())
            {
                //2. Parameters
                foreach (string key in values.Keys)
                {
                    //write to Request stream
                    var buffer = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
                    // Each field part is written as a delimiter line, then a Content-Disposition
                    // header, then a blank line, then the UTF-8 value followed by a newline.
                    requestStream.Write(buffer, 0, buffer.Length);
                    buffer = Encoding.ASCII.GetBytes($"Content-Disposition: form-data; name=\"{key}\"{Environment.NewLine}{Environment.NewLine}");
                    requestStream.Write(buffer, 0, buffer.Length);
                    buffer = Encoding.UTF8.GetBytes(values[key] + Environment.NewLine);
                    requestStream.Write(buffer, 0, buffer.Length);
                }
                //3. Files
                foreach (var file in files)
                {
                    //write to Request stream
                    var buffer = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
                    requestStream.Write(buffer, 0, buffer.Length);
                    // The part name is only the file name, while filename carries the full path
                    // exactly as it was passed in.
                    buffer = Encoding.UTF8.GetBytes($"Content-Disposition: form-data; name=\"{Path.GetFileName(file)}\"; filename=\"{file}\"{Environment.NewLine}");
                    requestStream.Write(buffer, 0, buffer.Length);
                    buffer = Encoding.ASCII.GetBytes($"Content-Type: application/octet-stream{Environment.NewLine}{Environment.NewLine}");
                    requestStream.Write(buffer, 0, buffer.Length);

                    // FileShare.ReadWrite lets a file that is still open for writing elsewhere be
                    // read and copied into the request.
                    using (var fileStream = System.IO.File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        fileStream.CopyTo(requestStream);
                    
                    // This newline ends the file data so that the next delimiter starts on its own
                    // line.
                    buffer = Encoding.ASCII.GetBytes(Environment.NewLine);
                    requestStream.Write(buffer, 0, buffer.Length);
                }

                // A trailing double dash on the last delimiter marks the end of the multipart
                // body.
                var boundaryBytes = Encoding.ASCII.GetBytes(boundary + "--");
                requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
            }

            //4. Response
            using (var response = request.GetResponse())
            using (var responseStream = response.GetResponseStream())
            using (var stream = new MemoryStream())
            {
                // If the response stream is null, the MemoryStream stays empty and an empty array
                // is returned.
                if (responseStream != null)
                    responseStream.CopyTo(stream);

                return stream.ToArray();
            }
            
        }
    }
}
