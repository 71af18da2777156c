// Stand-in for the count server that the count boards poll, which can't be had here.
// Usage: mono CountServer.exe <count file> [prefix, default http://localhost:8392/butchery/]
// Answers GET <prefix>count with {"count": N}, N read from the count file at each request, so the
// count can be changed while it runs; 404 for any other path.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace LormeDor.ScoreboardWinService.CountServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            var prefix = args.Length > 1 ? args[1] : "http://localhost:8392/butchery/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine($"Count server listening on {prefix}, count read from {args[0]}");
            while (true)
            {
                var context = listener.GetContext();
                var response = context.Response;
                int count;
                if (context.Request.HttpMethod != "GET" || context.Request.Url.AbsolutePath != new Uri(prefix).AbsolutePath + "count")
                    response.StatusCode = 404;
                else if (!int.TryParse(File.ReadAllText(args[0]).Trim(), out count))
                    response.StatusCode = 500;
                else
                {
                    var body = Encoding.UTF8.GetBytes($"{{\"count\": {count}}}");
                    response.ContentType = "application/json";
                    response.OutputStream.Write(body, 0, body.Length);
                }
                response.Close();
            }
        }
    }
}
