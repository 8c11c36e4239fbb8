// Stand-in of the product's central web service, for local runs and tests only: an HTTP server
// on 127.0.0.1 serving the routes that RemoteSupportCommon.UserClient calls. Users, keys,
// computers, sessions and reset tokens live in memory; a reset token is printed on standard
// output in place of the mail that would carry it.
using CentralizedAPI.Reports;
using CentralizedAPI.Responses;
using Newtonsoft.Json;
using RemoteSupportCommon.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace CentralServiceStub
{
    internal class User
    {
        public string Password;
        public string DisplayName;
        public List<AccountComputerResponse> Computers = new List<AccountComputerResponse>();
        public List<DetailedSession> Sessions = new List<DetailedSession>();
    }

    internal class Computer
    {
        public string Owner;
        public bool UnattendedEnabled;
    }

    internal class Reply
    {
        public int Status;
        public object Body;
        public Reply(int status, object body) { Status = status; Body = body; }
    }

    internal static class Program
    {
        private const string RelayUrl = "ws://127.0.0.1/relay";
        private static readonly Dictionary<string, User> users = new Dictionary<string, User>();
        private static readonly Dictionary<Guid, KeyValuePair<string, string>> keys = new Dictionary<Guid, KeyValuePair<string, string>>();
        private static readonly Dictionary<string, Computer> computers = new Dictionary<string, Computer>();
        private static readonly Dictionary<string, string> resetTokens = new Dictionary<string, string>();
        private static int lastId;

        private static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"Central service stand-in listening on http://127.0.0.1:{port}");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Reply reply;
                try
                {
                    reply = Handle(context.Request);
                }
                catch (Exception ex)
                {
                    reply = new Reply(400, new ExceptionResponse { Message = ex.Message });
                }
                byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply.Body));
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static Reply Ok(object body) => new Reply(200, body);

        private static Reply Error(int status, string message) => new Reply(status, new ExceptionResponse { Message = message });

        /// <summary>
        /// The user whose key signed the request: the signature covers the method, the full URI,
        /// the timestamp and the body, as the client makes it. Null when it does not match.
        /// </summary>
        private static string SignedUser(HttpListenerRequest request, string body)
        {
            Guid guid;
            KeyValuePair<string, string> key;
            string signature = request.Headers["X-SIGNATURE"];
            string timestamp = request.Headers["X-TIMESTAMP"];
            if (signature == null || !Guid.TryParse(request.Headers["X-SIGNATURE-GUID"], out guid) || !keys.TryGetValue(guid, out key))
            {
                return null;
            }
            string uri = "http://" + request.Headers["Host"] + request.RawUrl;
            return SignatureHelper.ComputeSignature(key.Value, request.HttpMethod, uri, timestamp, body) == signature ? key.Key : null;
        }

        private static LoginResponse NewKey(string userName)
        {
            var response = new LoginResponse { SignatureGuid = Guid.NewGuid(), SignatureKey = Convert.ToBase64String(Guid.NewGuid().ToByteArray()) };
            keys[response.SignatureGuid] = new KeyValuePair<string, string>(userName, response.SignatureKey);
            return response;
        }

        private static Reply Handle(HttpListenerRequest request)
        {
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            string method = request.HttpMethod;
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            string route = path[0];

            if (method == "POST" && route == "login" && path.Length == 1)
            {
                var login = JsonConvert.DeserializeObject<LoginRequest>(body);
                User user;
                if (!users.TryGetValue(login.UserName ?? "", out user) || user.Password != login.Password)
                {
                    return Error(401, "Wrong user name or password");
                }
                return Ok(NewKey(login.UserName));
            }
            if (method == "GET" && route == "login" && path.Length == 2)
            {
                Computer computer;
                if (!computers.TryGetValue(path[1], out computer))
                {
                    return Error(404, "This computer is not claimed by any user");
                }
                return Ok(NewKey(computer.Owner));
            }
            if (method == "POST" && route == "register")
            {
                var register = JsonConvert.DeserializeObject<RegisterRequest>(body);
                if (string.IsNullOrEmpty(register.UserName) || string.IsNullOrEmpty(register.Password))
                {
                    return Error(400, "A user name and a password are needed");
                }
                if (users.ContainsKey(register.UserName))
                {
                    return Error(409, $"The user {register.UserName} already exists");
                }
                users[register.UserName] = new User { Password = register.Password, DisplayName = register.UserName };
                return Ok(new ExceptionResponse());
            }
            if (route == "resetpassword")
            {
                return ResetPassword(method, request, body);
            }

            string userName = SignedUser(request, body);
            if (userName == null)
            {
                return Error(401, "Missing or wrong signature");
            }
            User current = users[userName];

            if (method == "GET" && route == "logout")
            {
                foreach (Guid guid in keys.Where(k => k.Value.Key == userName).Select(k => k.Key).ToList())
                {
                    keys.Remove(guid);
                }
                return Ok(new ExceptionResponse());
            }
            if (route == "computer" && path.Length >= 2)
            {
                return ComputerRoute(method, path, request, userName, current);
            }
            if (method == "GET" && route == "usercomputers")
            {
                return Ok(current.Computers);
            }
            if (route == "usercomputer")
            {
                return UserComputerRoute(method, path, body, current);
            }
            if (route == "userinfo")
            {
                if (method == "POST")
                {
                    current.DisplayName = JsonConvert.DeserializeObject<ClientUserInfoResponse>(body).DisplayName;
                }
                return Ok(new ClientUserInfoResponse { UserName = userName, DisplayName = current.DisplayName });
            }
            if (route == "report")
            {
                return ReportRoute(method, path, request, body, current);
            }
            return Error(404, "No such route");
        }

        private static Reply ComputerRoute(string method, string[] path, HttpListenerRequest request, string userName, User current)
        {
            string id = path[1];
            string action = path.Length > 2 ? path[2] : null;
            if (action == "claim")
            {
                Computer claimed;
                if (!computers.TryGetValue(id, out claimed))
                {
                    claimed = computers[id] = new Computer();
                }
                claimed.Owner = userName;
                return Ok(new ExceptionResponse());
            }
            Computer computer;
            if (!computers.TryGetValue(id, out computer))
            {
                return Error(404, "Unknown computer");
            }
            if (action == "notifyunattendedenabled")
            {
                computer.UnattendedEnabled = bool.Parse(request.QueryString["isenabled"]);
                return Ok(new ExceptionResponse());
            }
            if (action == "relay")
            {
                current.Sessions.Add(new DetailedSession { Id = ++lastId, ComputerId = id, Date = DateTime.Now, Comment = "" });
            }
            else if (action != null)
            {
                return Error(404, "No such route");
            }
            return Ok(new GetComputerResponse { Id = id, UserName = computer.Owner, RelayUrl = RelayUrl, UnattendedEnabled = computer.UnattendedEnabled });
        }

        private static Reply UserComputerRoute(string method, string[] path, string body, User current)
        {
            if (method == "DELETE" && path.Length == 2)
            {
                int removed = current.Computers.RemoveAll(c => c.Id == int.Parse(path[1]));
                return removed > 0 ? Ok(new ExceptionResponse()) : Error(404, "Unknown computer");
            }
            var computer = JsonConvert.DeserializeObject<AccountComputerResponse>(body);
            if (computer.Id == 0)
            {
                computer.Id = ++lastId;
                current.Computers.Add(computer);
                return Ok(computer);
            }
            int index = current.Computers.FindIndex(c => c.Id == computer.Id);
            if (index < 0)
            {
                return Error(404, "Unknown computer");
            }
            current.Computers[index] = computer;
            return Ok(computer);
        }

        private static Reply ReportRoute(string method, string[] path, HttpListenerRequest request, string body, User current)
        {
            if (method == "POST")
            {
                DetailedSession session = current.Sessions.FirstOrDefault(s => s.Id == int.Parse(path[1]));
                if (session == null)
                {
                    return Error(404, "Unknown session");
                }
                session.Comment = JsonConvert.DeserializeObject<ChangeSessionCommentRequest>(body).Comment;
                return Ok(new ExceptionResponse());
            }
            // from and to are DateTime ticks.
            long from = request.QueryString["from"] != null ? long.Parse(request.QueryString["from"]) : DateTime.MinValue.Ticks;
            long to = request.QueryString["to"] != null ? long.Parse(request.QueryString["to"]) : DateTime.MaxValue.Ticks;
            if (path.Length == 1)
            {
                return Ok(current.Sessions.Where(s => s.Date.Ticks >= from && s.Date.Ticks <= to).ToList());
            }
            switch (path[1])
            {
                case "today":
                    from = DateTime.Today.Ticks;
                    break;
                case "week":
                    from = DateTime.Today.AddDays(-7).Ticks;
                    break;
                case "month":
                    from = DateTime.Today.AddMonths(-1).Ticks;
                    break;
                case "custom":
                    break;
                default:
                    return Error(404, "Unknown report");
            }
            if (path[1] != "custom")
            {
                to = DateTime.MaxValue.Ticks;
            }
            return Ok(new SumUpReportResponse { SessionCount = current.Sessions.Count(s => s.Date.Ticks >= from && s.Date.Ticks <= to) });
        }

        private static Reply ResetPassword(string method, HttpListenerRequest request, string body)
        {
            if (method == "GET")
            {
                string userName = request.QueryString["username"];
                if (userName == null || !users.ContainsKey(userName))
                {
                    return Error(404, "Unknown user");
                }
                string token = Guid.NewGuid().ToString("N");
                resetTokens[token] = userName;
                Console.WriteLine($"Reset password token for {userName}: {token}");
                return Ok(new ExceptionResponse());
            }
            var reset = JsonConvert.DeserializeObject<ResetPasswordRequest>(body);
            string owner;
            if (reset.Token == null || !resetTokens.TryGetValue(reset.Token, out owner))
            {
                return Error(400, "Unknown or used token");
            }
            resetTokens.Remove(reset.Token);
            users[owner].Password = reset.Password;
            return Ok(new ExceptionResponse());
        }
    }
}
