// Stand-in for the ad platform's servers (config, ad server, tracking, file hosting): one small
// HTTP/1.1 server on 127.0.0.1 serving a data folder, the ad inventory. (A TcpListener, as
// HttpListener bound to 127.0.0.1 refuses the proxied requests, whose host is another name.) The SDK reaches it through
// http_proxy, so it routes by path whatever the host name:
//   GET /{apiKey}/{appId}.json        the config file, else 404
//   POST /usage, /analytics, /impression, /request, /cta, and GETs under /track/ with no file:
//                                     200, the event appended as one line to {data}/events.log
//   any other POST, body ["id"]       {data}/placements/{id}.json, else 400 invalid placement id
//   any other GET                     the file under {data} (VAST XML, MP4, OBJ), else 404
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace AdServer
{
    public class AdPlatformServer : IDisposable
    {
        static readonly string[] EventPaths = { "/usage", "/analytics", "/impression", "/request", "/cta" };
        readonly TcpListener listener;
        readonly string data;
        readonly object gate = new object();

        /// <summary>Every request received: method, path, headers and body.</summary>
        public List<ReceivedRequest> Received { get; } = new List<ReceivedRequest>();
        public string EventsLog => Path.Combine(data, "events.log");

        public AdPlatformServer(int port, string dataFolder)
        {
            data = Path.GetFullPath(dataFolder);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => { using (client) try { Answer(client.GetStream()); } catch (Exception e) { Console.Error.WriteLine("AdServer: " + e); } }) { IsBackground = true }.Start();
            }
        }

        static string ReadLine(Stream s)
        {
            var line = new StringBuilder();
            for (int b = s.ReadByte(); b >= 0 && b != '\n'; b = s.ReadByte()) if (b != '\r') line.Append((char)b);
            return line.ToString();
        }

        void Answer(Stream stream)
        {
            string[] start = ReadLine(stream).Split(' ');
            if (start.Length < 3) { Console.Error.WriteLine("AdServer: bad request line " + string.Join(" ", start)); return; }
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (string line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
                headers[line.Substring(0, Math.Max(0, line.IndexOf(':')))] = line.Substring(line.IndexOf(':') + 1).Trim();
            if (headers.TryGetValue("Expect", out string expect) && expect == "100-continue")
                stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
            var content = new byte[headers.TryGetValue("Content-Length", out string length) ? int.Parse(length) : 0];
            for (int read = 0; read < content.Length;) read += Math.Max(1, stream.Read(content, read, content.Length - read));
            var request = new ReceivedRequest
            {
                Method = start[0], Headers = headers, Body = Encoding.UTF8.GetString(content),
                Path = Uri.UnescapeDataString(start[1].Contains("://") ? new Uri(start[1]).AbsolutePath : start[1].Split('?')[0]),
            };
            lock (gate) Received.Add(request);
            string path = request.Path, body = request.Body;

            int status = 200;
            byte[] answer = new byte[0];
            string file = Path.GetFullPath(Path.Combine(data, path.TrimStart('/')));
            bool servable = file.StartsWith(data) && File.Exists(file);
            if (request.Method == "POST" && Array.IndexOf(EventPaths, path) >= 0) Log(path + " " + body);
            else if (request.Method == "POST")
            {
                string id = Regex.Match(body, "\"([^\"]*)\"").Groups[1].Value;
                string placement = Path.Combine(data, "placements", id + ".json");
                if (id.Length > 0 && id.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && File.Exists(placement)) answer = File.ReadAllBytes(placement);
                else
                {
                    status = 400;
                    answer = Encoding.UTF8.GetBytes("{\"message\":\"invalid placement id\",\"id\":\"" + id + "\"}");
                }
            }
            else if (servable) answer = File.ReadAllBytes(file);
            else if (path.StartsWith("/track/")) Log("GET " + path);
            else status = 404;

            string reason = status == 200 ? "OK" : status == 400 ? "Bad Request" : "Not Found";
            byte[] head = Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 {0} {1}\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n", status, reason, answer.Length));
            stream.Write(head.Concat(answer).ToArray(), 0, head.Length + answer.Length);
        }

        void Log(string line)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(line.Replace("\n", " ") + Environment.NewLine);
            lock (gate)
                using (var log = new FileStream(EventsLog, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    log.Write(bytes, 0, bytes.Length);
        }

        public void Dispose() => listener.Stop();

        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: AdServer.exe PORT DATA_FOLDER");
                Environment.Exit(2);
            }
            using (new AdPlatformServer(int.Parse(args[0]), args[1]))
            {
                Console.WriteLine("Ad platform stand-in on 127.0.0.1:" + args[0] + ", serving " + args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }

    public class ReceivedRequest
    {
        public string Method, Path, Body;
        public Dictionary<string, string> Headers;
    }
}
