// Stand-in for the DMSkin UI library's HTTP helper: only what Wallpaper.Maker calls.
// It does a plain HTTP GET with HttpWebRequest.
using System;
using System.IO;
using System.Net;

namespace DMSkin.Core
{
    /// <summary>What the result of a request is read as.</summary>
    public enum ResultType
    {
        /// <summary>The body is kept as bytes in <see cref="HttpResult.ResultByte"/>.</summary>
        Byte,
    }

    /// <summary>A request to make.</summary>
    public class HttpItem
    {
        /// <summary>The address to GET.</summary>
        public string URL { get; set; }

        public ResultType ResultType { get; set; }
    }

    /// <summary>The outcome of a request.</summary>
    public class HttpResult
    {
        /// <summary>The server's status code, or 0 when no whole response was received.</summary>
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>The body.</summary>
        public byte[] ResultByte { get; set; }
    }

    /// <summary>Makes HTTP requests.</summary>
    public class HTTP
    {
        /// <summary>GETs <see cref="HttpItem.URL"/>. Never throws: a failure shows as a StatusCode that is not OK.</summary>
        public HttpResult GetHtml(HttpItem item)
        {
            var result = new HttpResult();
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(item.URL);
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var body = response.GetResponseStream())
                using (var memory = new MemoryStream())
                {
                    body.CopyTo(memory);
                    result.StatusCode = response.StatusCode;
                    result.ResultByte = memory.ToArray();
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                // A status such as 404 arrives as an exception that still carries the response.
                result.StatusCode = response.StatusCode;
                response.Dispose();
            }
            catch (Exception)
            {
                result.StatusCode = 0;
            }
            return result;
        }
    }
}
