/*
 * Stand-in for the analytics log server that ZenveTor uploads to. Listens on 127.0.0.1 with
 * HttpListener, accepts POST /api/log/gzip/receive with the multipart file field "body", gunzips
 * it, prints the JSON (and appends it to a file when one is given) and answers 200.
 * Usage: LogReceiver.exe [port] [--fail] [file]   (--fail answers 500 to every upload)
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace LogReceiver
{
    public static class Program
    {
        static void Main(string[] args)
        {
            var port = args.Length > 0 && int.TryParse(args[0], out var p) ? p : 5080;
            var fail = args.Contains("--fail");
            var file = args.Skip(1).FirstOrDefault(a => a != "--fail");
            Listen(port, () => fail, json =>
            {
                Console.WriteLine(json);
                if (file != null)
                {
                    File.AppendAllText(file, json + Environment.NewLine);
                }
            });
            Console.WriteLine("LogReceiver listening on http://127.0.0.1:" + port + "/" + (fail ? " (answering 500)" : ""));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Serves uploads on a background thread; fail() is asked per request.
        /// </summary>
        public static HttpListener Listen(int port, Func<bool> fail, Action<string> received)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try
                    {
                        ctx = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    var status = 404;
                    if (ctx.Request.HttpMethod == "POST" && ctx.Request.Url.AbsolutePath == "/api/log/gzip/receive")
                    {
                        status = 400;
                        var gz = ReadPart(ctx.Request, "body");
                        if (gz != null)
                        {
                            using (var unzip = new GZipStream(new MemoryStream(gz), CompressionMode.Decompress))
                            using (var reader = new StreamReader(unzip, Encoding.UTF8))
                            {
                                received(reader.ReadToEnd());
                            }
                            status = fail() ? 500 : 200;
                        }
                    }
                    ctx.Response.StatusCode = status;
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        /// <summary>
        /// Returns the bytes of the multipart/form-data part named name, or null.
        /// </summary>
        private static byte[] ReadPart(HttpListenerRequest request, string name)
        {
            var type = request.ContentType ?? "";
            var at = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (at < 0)
            {
                return null;
            }
            var boundary = "--" + type.Substring(at + 9).Trim('"');
            var ms = new MemoryStream();
            request.InputStream.CopyTo(ms);
            // Latin-1 maps every byte to one char, so offsets in the text are offsets in the bytes.
            var latin1 = Encoding.GetEncoding("ISO-8859-1");
            var text = latin1.GetString(ms.ToArray());
            foreach (var part in text.Split(new[] { boundary }, StringSplitOptions.None))
            {
                var headEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headEnd > 0 && part.Substring(0, headEnd).Contains("name=\"" + name + "\""))
                {
                    var content = part.Substring(headEnd + 4);
                    if (content.EndsWith("\r\n"))
                    {
                        content = content.Substring(0, content.Length - 2);
                    }
                    return latin1.GetBytes(content);
                }
            }
            return null;
        }
    }
}
