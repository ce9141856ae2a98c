// Stands in for the capture server that LansaLin uploads to: an HttpListener on 127.0.0.1 that
// stores uploads in a folder, serves them back, and offers its latest version to update checks.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace CaptureServer
{
    public static class Program
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        /// <summary>
        /// Arguments: port, API key, latest version, storage folder.
        /// </summary>
        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1], Version.Parse(args[2]), args[3]);
            Console.WriteLine($"Capture server listening on http://127.0.0.1:{args[0]}/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port, string apiKey, Version latestVersion, string folder)
        {
            var prefix = $"http://127.0.0.1:{port}/";
            var contentTypes = new ConcurrentDictionary<string, string>();
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Directory.CreateDirectory(folder);

            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }

                    var request = context.Request;
                    var response = context.Response;
                    var path = request.Url.AbsolutePath;
                    string text = null;
                    string id;

                    if (request.HttpMethod == "POST" && path == "/Post/")
                    {
                        var image = ReadPart(request, "image");
                        if (request.Headers["X-LANSALIN-APIKEY"] != apiKey)
                        {
                            response.StatusCode = 401;
                            text = "Wrong API key";
                        }
                        else if (image == null)
                        {
                            response.StatusCode = 400;
                            text = "No image part";
                        }
                        else
                        {
                            id = Guid.NewGuid().ToString("N");
                            File.WriteAllBytes(Path.Combine(folder, id), image.Item2);
                            contentTypes[id] = image.Item1;
                            text = prefix + "Files/" + id;
                        }
                    }
                    else if (request.HttpMethod == "GET" && path == "/CheckForUpdates/")
                    {
                        Version version;
                        if (Version.TryParse(request.QueryString["version"], out version) && latestVersion > version)
                            text = $"Version {latestVersion} is available";
                        else
                            response.StatusCode = 204;
                    }
                    else if (request.HttpMethod == "GET" && path.StartsWith("/Files/") && contentTypes.ContainsKey(id = path.Substring(7)))
                    {
                        var bytes = File.ReadAllBytes(Path.Combine(folder, id));
                        response.ContentType = contentTypes[id];
                        response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                    else
                    {
                        response.StatusCode = 404;
                    }

                    if (text != null)
                    {
                        var bytes = Encoding.UTF8.GetBytes(text);
                        response.ContentType = "text/plain; charset=utf-8";
                        response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                    response.Close();
                }
            }) { IsBackground = true }.Start();

            return listener;
        }

        /// <summary>
        /// Finds the named part of a multipart/form-data body: its content type and bytes, or null.
        /// </summary>
        private static Tuple<string, byte[]> ReadPart(HttpListenerRequest request, string name)
        {
            var boundaryIndex = (request.ContentType ?? string.Empty).IndexOf("boundary=", StringComparison.Ordinal);
            if (boundaryIndex < 0)
                return null;

            var boundary = "--" + request.ContentType.Substring(boundaryIndex + 9).Trim('"');
            string body;
            using (var reader = new StreamReader(request.InputStream, Latin1))
            {
                body = reader.ReadToEnd();
            }

            foreach (var part in body.Split(new[] { boundary }, StringSplitOptions.None))
            {
                var headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0 || part.IndexOf($"name=\"{name}\"", 0, headerEnd, StringComparison.Ordinal) < 0)
                    continue;

                var contentType = "application/octet-stream";
                foreach (var header in part.Substring(0, headerEnd).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (header.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase))
                        contentType = header.Substring(13).Trim();
                }

                // The part ends with the CRLF that comes before the next boundary.
                return Tuple.Create(contentType, Latin1.GetBytes(part.Substring(headerEnd + 4, part.Length - headerEnd - 6)));
            }

            return null;
        }
    }
}
