// STAND-IN: not SageTV's sagex web API, whose server can't be had here. A small HTTP server on
// 127.0.0.1 that answers the four calls StandbyHelper makes, from a state file that it reads afresh
// at each request:
//   GetCurrentlyRecordingMediaFiles  <Result> with a <MediaFile> per "recording TITLE" line
//   GetConnectedClients              <Result> with an <Item> per "client ADDRESS" line
//   GetUIContextNames                <Result> with an <Item> per "context NAME" line
//   GetScheduledRecordings           <Result> with an <Airing> per "airing MINUTES" line, its
//                                    <AiringStartTime> that many minutes from the request, in
//                                    milliseconds since 1970 UTC
// Lines starting with # are comments. Any other call gets 400. Started with a user name and
// password it asks for HTTP Basic authentication and refuses any other login.
//
// Usage: SagexServer.exe PORT STATEFILE [USER PASSWORD]

using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace SagexStandIn
{
    public class SagexServer : IDisposable
    {
        private HttpListener _listener = new HttpListener();
        private string _stateFile;
        private string _login = null;

        public SagexServer(int port, string stateFile, string user, string password)
        {
            _stateFile = stateFile;
            if (user != null)
                _login = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));

            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            _listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            _listener.Start();
            Thread serve = new Thread(Serve);
            serve.IsBackground = true;
            serve.Start();
        }

        private void Serve()
        {
            try
            {
                while (_listener.IsListening)
                    Answer(_listener.GetContext());
            }
            catch (HttpListenerException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                if (_login != null && context.Request.Headers["Authorization"] != _login)
                {
                    response.StatusCode = 401;
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"sagex\"");
                    return;
                }

                XElement result = context.Request.Url.AbsolutePath == "/sagex/api" ? Call(context.Request.QueryString["c"]) : null;
                if (result == null)
                {
                    response.StatusCode = 400;
                    return;
                }

                byte[] body = Encoding.UTF8.GetBytes(result.ToString());
                response.ContentType = "text/xml; charset=utf-8";
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>
        /// The answer to one sagex call, built from the state file as it is now; null for a call
        /// that this stand-in does not serve.
        /// </summary>
        private XElement Call(string name)
        {
            string kind;
            switch (name)
            {
                case "GetCurrentlyRecordingMediaFiles": kind = "recording"; break;
                case "GetConnectedClients": kind = "client"; break;
                case "GetUIContextNames": kind = "context"; break;
                case "GetScheduledRecordings": kind = "airing"; break;
                default: return null;
            }

            XElement result = new XElement("Result");
            foreach (string line in File.ReadAllLines(_stateFile))
            {
                string[] parts = line.Trim().Split(new char[] { ' ' }, 2);
                if (parts.Length < 2 || parts[0] != kind)
                    continue;

                string value = parts[1].Trim();
                if (kind == "recording")
                    result.Add(new XElement("MediaFile", new XElement("MediaTitle", value)));
                else if (kind == "airing")
                {
                    long start = (long)(DateTime.UtcNow.AddMinutes(Convert.ToDouble(value)) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
                    result.Add(new XElement("Airing", new XElement("AiringStartTime", start)));
                }
                else
                    result.Add(new XElement("Item", value));
            }

            return result;
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2 && args.Length != 4)
            {
                Console.Error.WriteLine("Usage: SagexServer.exe PORT STATEFILE [USER PASSWORD]");
                Environment.Exit(2);
            }

            new SagexServer(Convert.ToInt32(args[0]), args[1], args.Length == 4 ? args[2] : null, args.Length == 4 ? args[3] : null);
            Console.WriteLine("sagex stand-in on http://127.0.0.1:{0}/sagex/api, state from {1}", args[0], args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
