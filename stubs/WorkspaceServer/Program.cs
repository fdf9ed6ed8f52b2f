// Stand-in for the workspace server, for tests and tries on this machine; not the real server.
// It reads workspace.json beside it (users, calendars, address books, busy times) and listens on
// http://127.0.0.1:<port>/ given on its command line:
//   POST /token    token endpoint (refresh_token and authorization_code grants, form-encoded);
//                  an unknown token answers error_code 6. A plain stand-in of a sign-in service.
//   GET  /login    login page: redirects to redirect_uri with a code and the given state; the
//                  code signs in the first user of the data file.
//   POST /sso      SSO endpoint: {"email": ...} gives that user's tokens.
//   POST /graphql  operations Calendar and FreebusyQuery, computed from the data file.
//   anything else  DAV: checked (Basic with the data file's password, or Bearer with a token
//                  issued here), then passed on to radicale with X-Remote-User set.
// Radicale is started on another loopback port with a fresh storage folder; at start each
// calendar and address book is created under its uid in the homes of its owner and members.
// The server stops on Enter or when its input closes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WorkspaceServer
{
    internal class Session
    {
        public string Email;
        public DateTime Expiry;
    }

    internal static class Program
    {
        private static JObject _data;
        private static int _davPort;
        private static readonly ConcurrentDictionary<string, Session> AccessTokens = new ConcurrentDictionary<string, Session>();
        private static readonly ConcurrentDictionary<string, string> RefreshTokens = new ConcurrentDictionary<string, string>();
        private static readonly ConcurrentDictionary<string, string> Codes = new ConcurrentDictionary<string, string>();

        private static int Main(string[] args)
        {
            int port = int.Parse(args[0]);
            var dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "workspace.json");
            _data = JObject.Parse(File.ReadAllText(dataFile));
            _davPort = FreePort();
            var radicale = StartRadicale(port);
            try
            {
                CreateCollections();
                var listener = new HttpListener();
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                Task.Run(() => Listen(listener));
                Console.WriteLine($"Workspace stand-in on http://127.0.0.1:{port}/, DAV by radicale on port {_davPort}");
                Console.In.ReadLine();
                listener.Stop();
                return 0;
            }
            finally
            {
                if (!radicale.HasExited) radicale.Kill();
            }
        }

        private static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        private static Process StartRadicale(int port)
        {
            var folder = Path.Combine(Path.GetTempPath(), "workspace-dav-" + port);
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            var radicale = Process.Start(new ProcessStartInfo("radicale",
                $"--config --server-hosts 127.0.0.1:{_davPort} --auth-type http_x_remote_user " +
                $"--rights-type owner_only --storage-filesystem-folder \"{folder}\" --logging-level warning")
            { UseShellExecute = false });
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", _davPort)) return radicale;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new Exception("radicale did not start");
        }

        private static void CreateCollections()
        {
            foreach (var calendar in _data["calendars"])
                foreach (var user in Homes(calendar))
                    SendToDav("MKCALENDAR", $"/{user}/{calendar["uid"]}/", user,
                        "<?xml version=\"1.0\" encoding=\"utf-8\"?><C:mkcalendar xmlns:D=\"DAV:\" xmlns:C=\"urn:ietf:params:xml:ns:caldav\" xmlns:I=\"http://apple.com/ns/ical/\"><D:set><D:prop>" +
                        $"<D:displayname>{Xml(calendar["name"])}</D:displayname><I:calendar-color>{calendar["color"]}</I:calendar-color><I:calendar-order>{calendar["order"]}</I:calendar-order>" +
                        "</D:prop></D:set></C:mkcalendar>");
            foreach (var book in _data["addressBooks"])
                foreach (var user in Homes(book))
                    SendToDav("MKCOL", $"/{user}/{book["uid"]}/", user,
                        "<?xml version=\"1.0\" encoding=\"utf-8\"?><D:mkcol xmlns:D=\"DAV:\" xmlns:CR=\"urn:ietf:params:xml:ns:carddav\"><D:set><D:prop>" +
                        $"<D:resourcetype><D:collection/><CR:addressbook/></D:resourcetype><D:displayname>{Xml(book["name"])}</D:displayname>" +
                        "</D:prop></D:set></D:mkcol>");
        }

        private static IEnumerable<string> Homes(JToken collection)
            => new[] { (string)collection["owner"] }.Concat(collection["members"].Select(m => (string)m));

        private static string Xml(JToken value) => System.Security.SecurityElement.Escape((string)value);

        private static void SendToDav(string method, string path, string user, string body)
        {
            var request = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{_davPort}{path}");
            request.Method = method;
            request.Headers["X-Remote-User"] = user;
            request.ContentType = "application/xml; charset=utf-8";
            var bytes = Encoding.UTF8.GetBytes(body);
            request.ContentLength = bytes.Length;
            using (var stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
            try
            {
                request.GetResponse().Dispose();
            }
            catch (WebException e)
            {
                Console.Error.WriteLine($"{method} {path}: {e.Message}");
            }
        }

        private static async Task Listen(HttpListener listener)
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                _ = Task.Run(() => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var path = request.Url.AbsolutePath;
                if (path == "/token" && request.HttpMethod == "POST")
                    Token(HttpUtility.ParseQueryString(ReadBody(request)), response);
                else if (path == "/login")
                    Login(request, response);
                else if (path == "/sso" && request.HttpMethod == "POST")
                    Sso(JObject.Parse(ReadBody(request)), response);
                else if (path == "/graphql" && request.HttpMethod == "POST")
                    GraphQl(request, response);
                else
                    Dav(request, response);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) return reader.ReadToEnd();
        }

        private static void WriteJson(HttpListenerResponse response, object body)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            response.ContentType = "application/json; charset=utf-8";
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static JToken User(string email)
            => _data["users"].FirstOrDefault(u => string.Equals((string)u["email"], email, StringComparison.OrdinalIgnoreCase));

        private static string IssueAccessToken(string email, out DateTime expiry)
        {
            var token = Guid.NewGuid().ToString("N");
            expiry = DateTime.Now.AddSeconds((int)_data["tokenLifetimeSec"]);
            AccessTokens[token] = new Session { Email = (string)User(email)["email"], Expiry = expiry };
            return token;
        }

        private static string IssueRefreshToken(string email)
        {
            var token = Guid.NewGuid().ToString("N");
            RefreshTokens[token] = email;
            return token;
        }

        private static void Token(System.Collections.Specialized.NameValueCollection form, HttpListenerResponse response)
        {
            string email;
            bool known = form["grant_type"] == "refresh_token"
                ? RefreshTokens.TryGetValue(form["refresh_token"] ?? "", out email)
                : Codes.TryRemove(form["code"] ?? "", out email);
            if (!known)
            {
                WriteJson(response, new { error = "invalid_grant", error_code = 6, error_description = "token not found" });
                return;
            }
            var accessToken = IssueAccessToken(email, out _);
            var lifetime = (int)_data["tokenLifetimeSec"];
            if (form["grant_type"] == "refresh_token")
                WriteJson(response, new { access_token = accessToken, expires_in = lifetime });
            else
                WriteJson(response, new { access_token = accessToken, refresh_token = IssueRefreshToken(email), expires_in = lifetime });
        }

        private static void Login(HttpListenerRequest request, HttpListenerResponse response)
        {
            var code = Guid.NewGuid().ToString("N");
            Codes[code] = (string)_data["users"][0]["email"];
            var redirect = new UriBuilder(request.QueryString["redirect_uri"])
            {
                Query = "code=" + code + "&state=" + Uri.EscapeDataString(request.QueryString["state"] ?? "")
            };
            response.Redirect(redirect.Uri.AbsoluteUri);
        }

        private static void Sso(JObject body, HttpListenerResponse response)
        {
            var user = User((string)body["email"]);
            if (user == null)
            {
                response.StatusCode = 403;
                return;
            }
            var accessToken = IssueAccessToken((string)user["email"], out var expiry);
            WriteJson(response, new { access_token = accessToken, refresh_token = IssueRefreshToken((string)user["email"]), expiry });
        }

        private static string BearerUser(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Bearer ")) return null;
            return AccessTokens.TryGetValue(authorization.Substring(7), out var session) && session.Expiry > DateTime.Now
                ? session.Email
                : null;
        }

        private static void GraphQl(HttpListenerRequest request, HttpListenerResponse response)
        {
            var body = JObject.Parse(ReadBody(request));
            if (BearerUser(request.Headers["Authorization"]) == null)
            {
                WriteJson(response, new { errors = new[] { new { message = "access token is unknown or expired", extensions = new { type = "unauthorized" } } } });
                return;
            }
            var variables = body["variables"];
            if ((string)body["operationName"] == "Calendar")
            {
                var calendar = _data["calendars"].FirstOrDefault(c => (string)c["uid"] == (string)variables["uid"]);
                var owner = calendar == null ? null : User((string)calendar["owner"]);
                WriteJson(response, new
                {
                    data = new
                    {
                        calendar = calendar == null ? null : new
                        {
                            uid = calendar["uid"], title = calendar["name"],
                            owner = new { email = owner["email"], name = owner["name"] }
                        }
                    }
                });
                return;
            }
            var from = Utc(variables["from"]);
            var to = Utc(variables["to"]);
            WriteJson(response, new
            {
                data = new
                {
                    freebusy = variables["forUsers"].Select(u => (string)u).Select(user => new
                    {
                        user,
                        freebusy = _data["busy"]
                            .Where(b => string.Equals((string)b["user"], user, StringComparison.OrdinalIgnoreCase)
                                        && Utc(b["from"]) < to && Utc(b["to"]) > from)
                            .Select(b => new { from = b["from"], to = b["to"] })
                    })
                }
            });
        }

        private static DateTime Utc(JToken time) => ((DateTime)time).ToUniversalTime();

        private static string DavUser(string authorization)
        {
            if (authorization != null && authorization.StartsWith("Basic "))
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(new[] { ':' }, 2);
                var user = User(pair[0]);
                return user != null && pair.Length == 2 && (string)user["password"] == pair[1] ? (string)user["email"] : null;
            }
            return BearerUser(authorization);
        }

        private static void Dav(HttpListenerRequest request, HttpListenerResponse response)
        {
            var user = DavUser(request.Headers["Authorization"]);
            if (user == null)
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Basic realm=\"workspace\"");
                return;
            }
            var path = request.Url.PathAndQuery.TrimStart('/');
            if (path.StartsWith(".well-known/caldav") || path.StartsWith(".well-known/carddav"))
                path = "";
            var forward = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{_davPort}/{path}");
            forward.Method = request.HttpMethod;
            forward.AllowAutoRedirect = false;
            forward.Headers["X-Remote-User"] = user;
            foreach (var name in new[] { "Depth", "If-Match", "If-None-Match", "Destination", "Overwrite" })
                if (request.Headers[name] != null) forward.Headers[name] = request.Headers[name];
            if (request.ContentType != null) forward.ContentType = request.ContentType;
            if (request.HasEntityBody)
            {
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                forward.ContentLength = body.Length;
                using (var stream = forward.GetRequestStream()) body.WriteTo(stream);
            }
            HttpWebResponse answer;
            try
            {
                answer = (HttpWebResponse)forward.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                answer = (HttpWebResponse)e.Response;
            }
            using (answer)
            {
                response.StatusCode = (int)answer.StatusCode;
                foreach (var name in new[] { "Content-Type", "ETag", "Location", "DAV" })
                    if (answer.Headers[name] != null) response.AddHeader(name, answer.Headers[name]);
                using (var stream = answer.GetResponseStream()) stream.CopyTo(response.OutputStream);
            }
        }
    }
}
