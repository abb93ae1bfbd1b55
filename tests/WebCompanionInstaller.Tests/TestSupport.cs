/*
 * Provides two test helpers. The first is a loopback HTTP server that runs its accept loop on a
 * background thread, records each request body and replies with bytes from a caller-supplied
 * function. The second is a disposable scope that deletes one registry subtree under both local
 * machine and current user, both when it is created and when it is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace WebCompanionInstaller.Tests
{
    /// <summary>
    /// An HTTP endpoint, reached at 127.0.0.1, that answers every request with one body and keeps
    /// what it was sent.
    /// </summary>
    internal sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<HttpListenerRequest, byte[]> _answer;
        /// <summary>
        /// The serving thread adds to this list under a lock on the list itself.
        /// </summary>
        internal readonly List<string> Received = new List<string>();

        internal LoopbackServer(string body = "")
            : this(request => Encoding.UTF8.GetBytes(body))
        {
        }

        internal LoopbackServer(Func<HttpListenerRequest, byte[]> answer)
        {
            _answer = answer;
            // Binding to port 0 lets the OS choose a free port, which is read back and then
            // released for the HttpListener to use.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = string.Format("http://127.0.0.1:{0}/", port);
            // Any host name, so that the server can also answer as a proxy.
            _listener.Prefixes.Add(string.Format("http://*:{0}/", port));
            _listener.Start();
            // A background thread keeps a blocked GetContext from holding the test process open.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        internal string Url { get; private set; }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                try
                {
                    var context = _listener.GetContext();
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        lock (Received)
                        {
                            // The body is recorded before the answer function runs, so it is kept
                            // even if answering fails.
                            Received.Add(reader.ReadToEnd());
                        }
                    }
                    var body = _answer(context.Request);
                    // HttpListener needs the length set before the first write to the output
                    // stream.
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (System.Exception)
                {
                    // Closing the listener in Dispose makes GetContext throw, so this return ends
                    // the loop.
                    return;
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    /// <summary>
    /// Clears the product's registry keys (HKLM and HKCU) before and after a test.
    /// </summary>
    internal sealed class ProductRegistryScope : IDisposable
    {
        internal const string ProductKey = @"SOFTWARE\Melraria\Web Companion";

        internal ProductRegistryScope()
        {
            Clear();
        }

        public void Dispose()
        {
            Clear();
        }

        private static void Clear()
        {
            // Passing false makes a missing key no error. This clears the parent of ProductKey,
            // not just ProductKey.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Melraria", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Melraria", false);
        }
    }
}
