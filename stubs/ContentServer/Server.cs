// Stand-in for the publisher's content server: answers the API v3 calls of APICommunicationService from its data folder
// and serves the media files, over HTTP on 127.0.0.1. "{host}" in the data's JSON becomes this server's own root address.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace ContentServer
{
    public class Server
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string dataFolder;
        private readonly string reportFile;
        private readonly object reportLock = new object();

        public string host { get; private set; }

        // usage: ContentServer <port> [dataFolder] [reportFolder]
        public static void Main(string[] args)
        {
            string data = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");
            Server server = new Server(int.Parse(args[0]), data, args.Length > 2 ? args[2] : Path.GetTempPath());
            server.Start();
            Console.WriteLine("Server.Main() serving " + data + " at " + server.host + ", reports to " + server.reportFile);
            Thread.Sleep(Timeout.Infinite);
        }

        public Server(int port, string dataFolder, string reportFolder)
        {
            host = "http://127.0.0.1:" + port;
            this.dataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(reportFolder);
            reportFile = Path.Combine(Path.GetFullPath(reportFolder), "ContentServerReports.log");
            listener.Prefixes.Add(host + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return; // stopped
                    }
                    Task.Run(() => Handle(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimEnd('/');
            bool post = request.HttpMethod == "POST";
            int apiAt = path.IndexOf("/api/v3/");
            byte[] body;
            try
            {
                // a hub's apiUrl may carry a path: {host}/hub2/api/v3/media is answered from data/hub2/media.json
                if (path.EndsWith("/api/v3/media") || path.EndsWith("/api/v3/debug/media"))
                    body = ReadJson(path.Substring(0, apiAt) + "/media.json");
                else if (post && path.EndsWith("/api/device"))
                    body = Register(ReadForm(request));
                else if (post && path.EndsWith("/api/device/report"))
                    body = Report(ReadForm(request), path);
                else
                    body = ReadFile(path);
                context.Response.StatusCode = body == null ? 404 : 200;
            }
            catch (Exception e)
            {
                Console.WriteLine("Server.Handle() " + request.HttpMethod + " " + path + " failed: " + e.Message);
                context.Response.StatusCode = 500;
                body = null;
            }
            context.Response.ContentLength64 = body == null ? 0 : body.Length;
            if (body != null && request.HttpMethod != "HEAD")
                context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private byte[] ReadFile(string path)
        {
            string file = Path.Combine(dataFolder, path.TrimStart('/'));
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        private byte[] ReadJson(string path)
        {
            byte[] data = ReadFile(path);
            return data == null ? null : Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(data).Replace("{host}", host));
        }

        private static NameValueCollection ReadForm(HttpListenerRequest request)
        {
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return HttpUtility.ParseQueryString(reader.ReadToEnd());
            }
        }

        // device registration: the hub list from data/device.json, with the device code sent or a new one
        private byte[] Register(NameValueCollection form)
        {
            JsonNode answer = JsonNode.Parse(ReadJson("/device.json"));
            string code = form["deviceCode"];
            answer["deviceCode"] = string.IsNullOrEmpty(code) ? Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant() : code;
            return Encoding.UTF8.GetBytes(answer.ToJsonString());
        }

        // error report: one JSON line per report, appended to the report file
        private byte[] Report(NameValueCollection form, string path)
        {
            Dictionary<string, string> line = new Dictionary<string, string>();
            line["time"] = DateTime.UtcNow.ToString("o");
            line["path"] = path;
            foreach (string key in form.AllKeys)
                if (key != null)
                    line[key] = form[key];
            lock (reportLock)
            {
                File.AppendAllText(reportFile, JsonSerializer.Serialize(line) + "\n");
            }
            return Encoding.UTF8.GetBytes("{\"success\":true,\"code\":200}");
        }
    }
}
