// Stand-in for the vendor's web server (update check and licence registration of WebInfo), for runs
// without the network. Start: mono WebServer.exe PORT UPDATE_FOLDER. It listens on 127.0.0.1 as the
// target of http_proxy (so requests arrive with absolute URIs; plain paths work too), answers the
// update check with UPDATE_FOLDER/<product_name>.xml, refuses every registration (never a key) and
// answers 404 to anything else. It prints each request line, and after an update check's its form.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

static class WebServer
{
    const string UpdatePath = "/content/plugins/download/check-updates-2021.php";
    const string RegistrationPath = "/content/plugins/license/license-update.php";
    const string Refusal = "Registration is not available here: this test server issues no licence keys.";

    static void Main(string[] args)
    {
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + args[0]);
        while (true)
            using (TcpClient client = listener.AcceptTcpClient())
                try { Serve(client.GetStream(), args[1]); }
                catch (Exception e) { Console.WriteLine(e.Message); }
    }

    static void Serve(NetworkStream net, string folder)
    {
        string[] request = ReadLine(net).Split(' ');
        int length = 0;
        for (string line; (line = ReadLine(net)) != "";)
        {
            string name = line.Split(':')[0].Trim().ToLowerInvariant(), value = line.Substring(line.IndexOf(':') + 1).Trim();
            if (name == "content-length") length = int.Parse(value);
            if (name == "expect") Send(net, "100 Continue", null, null);
        }
        var body = new byte[length];
        for (int read = 0, n; read < length && (n = net.Read(body, read, length - read)) > 0; read += n) { }
        string path = new Uri(new Uri("http://localhost"), request[1]).AbsolutePath;
        Console.WriteLine(request[0] + " " + request[1]);

        if (path.StartsWith(UpdatePath))
        {
            Console.WriteLine(Encoding.UTF8.GetString(body));
            string product = Encoding.UTF8.GetString(body).Split('&').Select(f => f.Split('='))
                .Where(f => f[0] == "product_name").Select(f => Uri.UnescapeDataString(f[1].Replace('+', ' '))).FirstOrDefault();
            string file = Path.Combine(folder, Path.GetFileName(product ?? "") + ".xml");
            if (product != null && File.Exists(file))
            {
                Send(net, "200 OK", "text/xml; charset=utf-8", File.ReadAllBytes(file));
                return;
            }
        }
        else if (path == RegistrationPath)
        {
            Send(net, "200 OK", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(Refusal));
            return;
        }
        Send(net, "404 Not Found", "text/plain", Encoding.ASCII.GetBytes("Not found"));
    }

    static string ReadLine(Stream stream)
    {
        var line = new StringBuilder();
        for (int b; (b = stream.ReadByte()) >= 0 && b != '\n';)
            if (b != '\r') line.Append((char)b);
        return line.ToString();
    }

    static void Send(Stream stream, string status, string type, byte[] body)
    {
        string head = "HTTP/1.1 " + status + "\r\n" + (body == null ? "" :
            "Content-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n") + "\r\n";
        stream.Write(Encoding.ASCII.GetBytes(head), 0, head.Length);
        if (body != null) stream.Write(body, 0, body.Length);
    }
}
