using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Prinotix.Tests
{
    /// <summary>
    /// Runs the web stand-in (stubs/WebServer, built with the product) on a free loopback port and makes
    /// it this process's proxy, as http_proxy does for the host; Dispose stops it and restores the proxy.
    /// Tests still set the product's WebInfo.Protocol to "http".
    /// </summary>
    public sealed class WebStandIn : IDisposable
    {
        readonly Process _server;
        readonly IWebProxy _oldProxy = WebRequest.DefaultWebProxy;

        public int Port { get; }
        /// <summary>What the server printed: its start line, then one line per request.</summary>
        public readonly System.Collections.Generic.List<string> Lines = new System.Collections.Generic.List<string>();

        WebStandIn(string updatesFolder)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // tests/bin/<Configuration>/net48 -> stubs/WebServer/bin/<Configuration>/net48
            string bin = Path.GetDirectoryName(typeof(WebStandIn).Assembly.Location);
            string exe = Path.Combine(bin, "../../../../stubs/WebServer/bin", Path.GetFileName(Path.GetDirectoryName(bin)), "net48/WebServer.exe");
            _server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.GetFullPath(exe)}\" {Port} \"{updatesFolder}\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
            var listening = new System.Threading.ManualResetEventSlim();
            _server.OutputDataReceived += (s, e) => { if (e.Data == null) return; lock (Lines) Lines.Add(e.Data); listening.Set(); };
            _server.BeginOutputReadLine();
            listening.Wait(20000);
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Port);
        }

        public static WebStandIn Start(string updatesFolder) => new WebStandIn(updatesFolder);

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = _oldProxy;
            _server.Kill();
            _server.WaitForExit();
            _server.Dispose();
        }
    }
}
