// Starts the stand-ins for the QuantAsylum QA450 load box and QA480 generator (Qa450Server.cs, Qa480Server.cs)
// on loopback, where the program looks for them, and serves until the process is stopped:
//   mono stubs/QaServers/bin/Debug/net48/QaServers.exe
// Each request and each change of the boxes' state is written to the console.

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace QaServers
{
    internal static class Program
    {
        private static void Main()
        {
            new Qa450Server { Log = Console.Out }.Start(Qa450Server.Prefix);
            new Qa480Server { Log = Console.Out }.Start(Qa480Server.Prefix);
            Console.WriteLine("QA450 stand-in on " + Qa450Server.Prefix + ", QA480 stand-in on " + Qa480Server.Prefix);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// HTTP server on one loopback prefix, as the QA boxes' clients see them: each request is answered with
    /// Answer(method, path) as a JSON object of string values (the clients read a Dictionary of strings);
    /// null answers 404
    /// </summary>
    public abstract class JsonServer
    {
        public TextWriter Log = TextWriter.Null;

        private HttpListener listener;

        protected abstract Dictionary<string, string> Answer(string method, string path);

        public void Start(string prefix)
        {
            listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Dictionary<string, string> answer;
                lock (this)
                {
                    answer = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath);
                }
                Log.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, answer == null ? "404" : "200");

                StringBuilder json = new StringBuilder();
                foreach (KeyValuePair<string, string> pair in answer ?? new Dictionary<string, string>())
                {
                    json.Append(json.Length == 0 ? "{" : ",").AppendFormat("\"{0}\":\"{1}\"", pair.Key, pair.Value);
                }
                byte[] body = Encoding.UTF8.GetBytes(json.Length == 0 ? "{}" : json.Append("}").ToString());

                context.Response.StatusCode = answer == null ? 404 : 200;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
