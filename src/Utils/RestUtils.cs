/*
 * Sends GET and POST requests through HttpWebRequest and returns the response body as text. Both
 * public methods build their request in CreateRequest, which sets the method, a 30-second timeout
 * and the shared user agent. Both then read the reply in ReadResponse, so any failure comes out as
 * whatever GetResponse throws. GET puts its parameters in the query string, and POST writes a
 * UTF-8 JSON body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace WebCompanionInstaller.Utils
{
    /// <summary>
    /// Plain HTTP calls to the web services. Both return the response text and throw on failure.
    /// </summary>
    internal static class RestUtils
    {
        /// <summary>
        /// HttpWebRequest.Timeout is in milliseconds, so 30000 gives each request 30 seconds.
        /// </summary>
        private const int TimeoutMs = 30000;

        /// <summary>
        /// InstallUtils.GetUserAgent asks WMI for the OS name, so it is read once per run, not for
        /// every report.
        /// </summary>
        private static readonly Lazy<string> _userAgent = new Lazy<string>(InstallUtils.GetUserAgent);

        internal static string UserAgent
        {
            // The first read runs GetUserAgent, and every later read in the run returns that same
            // cached string.
            get { return _userAgent.Value; }
        }

        internal static string SendGetRequest(string url, List<KeyValuePair<string, string>> parms = null)
        {
            if (parms != null && parms.Count > 0)
            {
                // Joins with '&' when the URL already has a query and with '?' otherwise, escaping
                // keys and values; for example the pair ("a b", "1&2") becomes a%20b=1%262. A null
                // or empty list leaves the URL unchanged.
                url += (url.Contains("?") ? "&" : "?") +
                       string.Join("&", parms.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            }
            return ReadResponse(CreateRequest(url, "GET"));
        }

        internal static string SendPostRequest(string url, string json)
        {
            var request = CreateRequest(url, "POST");
            request.ContentType = "application/json";
            var body = Encoding.UTF8.GetBytes(json);
            // The body has to be written and its stream closed before GetResponse is called,
            // because closing the stream ends the upload.
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            return ReadResponse(request);
        }

        private static HttpWebRequest CreateRequest(string url, string method)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = TimeoutMs;
            // A null user agent leaves the request's default header in place.
            if (UserAgent != null)
            {
                request.UserAgent = UserAgent;
            }
            return request;
        }

        private static string ReadResponse(HttpWebRequest request)
        {
            // GetResponse throws WebException on an error status rather than returning a body;
            // disposing the response releases the connection.
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
