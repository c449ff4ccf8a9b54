// Stand-in for the DMSkin UI library's HTTP helper: only what Wallpaper.Maker calls.
// It does a plain HTTP GET with HttpWebRequest.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace DMSkin.Core
{
    /// <summary>
    /// What the result of a request is read as.
    /// </summary>
    public enum ResultType
    {
        /// <summary>The body is decoded into <see cref="HttpResult.Html"/>.</summary>
        String,

        /// <summary>The body is kept as bytes in <see cref="HttpResult.ResultByte"/>.</summary>
        Byte,
    }

    /// <summary>
    /// A request to make.
    /// </summary>
    public class HttpItem
    {
        /// <summary>The address to GET.</summary>
        public string URL { get; set; }

        /// <summary>How the body is returned. String by default.</summary>
        public ResultType ResultType { get; set; } = ResultType.String;
    }

    /// <summary>
    /// The outcome of a request.
    /// </summary>
    public class HttpResult
    {
        /// <summary>The server's status code, or 0 when no response was received.</summary>
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>The body, when the item asked for bytes.</summary>
        public byte[] ResultByte { get; set; }

        /// <summary>The body as text when the item asked for a string; the error message when no response was received.</summary>
        public string Html { get; set; }
    }

    /// <summary>
    /// Makes HTTP requests.
    /// </summary>
    public class HTTP
    {
        /// <summary>
        /// GETs <see cref="HttpItem.URL"/>. Never throws: a failure shows as a StatusCode that is not OK.
        /// </summary>
        public HttpResult GetHtml(HttpItem item)
        {
            HttpResult result = new HttpResult();
            HttpWebResponse response = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(item.URL);
                request.Method = "GET";
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                // A status such as 404 arrives as an exception that still carries the response.
                response = (HttpWebResponse)ex.Response;
            }
            catch (Exception ex)
            {
                result.Html = ex.Message;
                return result;
            }

            using (response)
            {
                result.StatusCode = response.StatusCode;
                try
                {
                    byte[] body = ReadAll(response.GetResponseStream());
                    if (item.ResultType == ResultType.Byte)
                    {
                        result.ResultByte = body;
                    }
                    else
                    {
                        result.Html = GetEncoding(response).GetString(body);
                    }
                }
                catch (Exception ex)
                {
                    // The body broke off part way, so the result is not usable.
                    result.StatusCode = 0;
                    result.ResultByte = null;
                    result.Html = ex.Message;
                }
            }
            return result;
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (stream)
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        private static Encoding GetEncoding(HttpWebResponse response)
        {
            try
            {
                if (!string.IsNullOrEmpty(response.CharacterSet))
                {
                    return Encoding.GetEncoding(response.CharacterSet.Trim('"'));
                }
            }
            catch (ArgumentException)
            {
                // An unknown charset name falls back to UTF-8.
            }
            return Encoding.UTF8;
        }
    }
}
