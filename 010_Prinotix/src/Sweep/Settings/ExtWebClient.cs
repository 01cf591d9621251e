/*
 * Makes every request of this WebClient a form POST whose url-encoded body is built from PostParam
 * when the request is created, and written into the request before it is returned.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;

namespace Prinotix.Sweep.Settings
{
    /// <summary>
    /// A WebClient whose requests are POSTs carrying PostParam as a form body.
    /// </summary>
    public class ExtWebClient : WebClient
    {
        public NameValueCollection PostParam { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            // A null value is sent as empty, so {a: "x y", b: null} gives "a=x%20y&b="; a null
            // PostParam throws NullReferenceException here.
            byte[] body = Encoding.GetBytes(string.Join("&", PostParam.AllKeys.Select(key =>
                Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(PostParam[key] ?? string.Empty))));
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            return request;
        }
    }
}
