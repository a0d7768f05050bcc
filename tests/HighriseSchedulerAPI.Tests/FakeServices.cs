/*
 * Plays both outside services in tests: an HttpListener on a free loopback port records each
 * request's path and body and answers through the replaceable Answer delegate. Serve runs on a
 * background task, so Requests is locked while it is added to; a test reads it after its
 * synchronous call returns, by which time the answer has been written and the request recorded.
 * Dispose closes the listener, which ends Serve, and deletes Folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace HighriseSchedulerAPI.Tests
{
    /// <summary>
    /// Plays the WhatsApp gateway and the reporting service on 127.0.0.1 at a free port: records
    /// each request and answers with what Answer returns for its path and body. Folder is a
    /// temporary folder for the alerts' documents.
    /// </summary>
    public sealed class FakeServices : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly List<(string Path, string Body)> Requests = new List<(string Path, string Body)>();
        public Func<string, string, (int Status, string Body)> Answer = (path, body) => (200, "{\"IsSuccess\":true,\"ClientMessage\":\"sent\"}");
        public string Url { get; }
        public string Folder { get; } = Directory.CreateTempSubdirectory().FullName;

        public FakeServices()
        {
            // Port 0 lets the OS pick a free port, whose number goes into Url; the probe stops
            // before HttpListener claims that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // GetContextAsync throws once Dispose closes the listener, and returning ends
                    // the loop.
                    return;
                }
                string path = context.Request.Url.AbsolutePath;
                string body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                lock (Requests)
                {
                    Requests.Add((path, body));
                }
                (int status, string answer) = Answer(path, body);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(answer));
                context.Response.Close();
            }
        }

        /// <summary>The fields of a multipart form body, by name.</summary>
        public static Dictionary<string, string> Fields(string body)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            // Takes each part's name and the text between the blank line after it and the next
            // boundary line, so only parts whose name line is their last header match; a repeated
            // name keeps its last value.
            foreach (Match part in Regex.Matches(body, "name=\"?([^\"\r\n;]+)\"?\r\n\r\n(.*?)\r\n--", RegexOptions.Singleline))
            {
                fields[part.Groups[1].Value] = part.Groups[2].Value;
            }
            return fields;
        }

        public void Dispose()
        {
            _listener.Close();
            Directory.Delete(Folder, true);
        }
    }
}
