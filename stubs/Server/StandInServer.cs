// Stands in for the sign-in REST service (verifyPassword, signupNewUser, getOobConfirmationCode) and the content host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public class StandInServer : IDisposable
    {
        class Account
        {
            public string localId;
            public string salt;
            public string hash;
        }

        readonly string _contentFolder;
        readonly string _accountsFile;
        readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        HttpListener _listener;
        Task _loop;

        public string BaseUrl { get; private set; }
        public string ContentUrl { get { return BaseUrl + "content/"; } }
        public string AuthUrl { get { return BaseUrl + "auth/"; } }

        public StandInServer(string contentFolder, string accountsFile)
        {
            _contentFolder = contentFolder;
            _accountsFile = accountsFile;
            if (_accountsFile != null && File.Exists(_accountsFile))
                _accounts = JsonConvert.DeserializeObject<Dictionary<string, Account>>(File.ReadAllText(_accountsFile));
        }

        public void Start()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            BaseUrl = $"http://127.0.0.1:{port}/";
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            _loop = Task.Run(Loop);
        }

        public void Stop()
        {
            if (_listener == null)
                return;
            _listener.Close();
            try { _loop.Wait(); } catch { }
            _listener = null;
        }

        public void Dispose()
        {
            Stop();
        }

        async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch { return; } // listener closed
                try { Handle(context); }
                catch (Exception e) { Console.Error.WriteLine("StandInServer: " + e.Message); }
                finally { context.Response.Close(); }
            }
        }

        void Handle(HttpListenerContext context)
        {
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
            if (path.StartsWith("content/") && context.Request.HttpMethod == "GET")
            {
                string file = Path.GetFullPath(Path.Combine(_contentFolder, path.Substring("content/".Length)));
                if (!file.StartsWith(Path.GetFullPath(_contentFolder) + Path.DirectorySeparatorChar) || !File.Exists(file))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                byte[] bytes = File.ReadAllBytes(file);
                context.Response.ContentType = "application/octet-stream";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                return;
            }
            if (!path.StartsWith("auth/") || context.Request.HttpMethod != "POST")
            {
                context.Response.StatusCode = 404;
                return;
            }

            JObject body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                try { body = JObject.Parse(reader.ReadToEnd()); }
                catch { body = null; }
            }
            JObject answer;
            // Any non-empty key passes; the real service rejects a key that does not belong to the
            // project with this same message.
            if (string.IsNullOrEmpty(context.Request.QueryString["key"]))
                answer = Error("API key not valid. Please pass a valid API key.");
            else if (body == null)
                answer = Error("INVALID_JSON_PAYLOAD");
            else
                answer = Auth(path.Substring("auth/".Length), body);
            if (answer == null)
            {
                context.Response.StatusCode = 404;
                return;
            }

            context.Response.StatusCode = answer["error"] != null ? 400 : 200;
            byte[] json = Encoding.UTF8.GetBytes(answer.ToString());
            context.Response.ContentType = "application/json; charset=UTF-8";
            context.Response.ContentLength64 = json.Length;
            context.Response.OutputStream.Write(json, 0, json.Length);
        }

        JObject Auth(string call, JObject body)
        {
            string email = ((string)body["email"] ?? string.Empty).Trim().ToLowerInvariant();
            string password = (string)body["password"] ?? string.Empty;
            bool validEmail = Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
            Account account;
            _accounts.TryGetValue(email, out account);

            switch (call)
            {
                case "verifyPassword":
                    if (!validEmail) return Error("INVALID_EMAIL");
                    if (password.Length == 0) return Error("MISSING_PASSWORD");
                    if (account == null) return Error("EMAIL_NOT_FOUND");
                    if (Hash(account.salt, password) != account.hash) return Error("INVALID_PASSWORD");
                    return SignedIn("identitytoolkit#VerifyPasswordResponse", account, email, true);

                case "signupNewUser":
                    if (!validEmail) return Error("INVALID_EMAIL");
                    if (password.Length == 0) return Error("MISSING_PASSWORD");
                    if (password.Length < 6) return Error("WEAK_PASSWORD : Password should be at least 6 characters");
                    if (account != null) return Error("EMAIL_EXISTS");
                    account = new Account { localId = RandomText(21), salt = RandomText(12) };
                    account.hash = Hash(account.salt, password);
                    _accounts[email] = account;
                    if (_accountsFile != null)
                        File.WriteAllText(_accountsFile, JsonConvert.SerializeObject(_accounts, Formatting.Indented));
                    return SignedIn("identitytoolkit#SignupNewUserResponse", account, email, false);

                case "getOobConfirmationCode":
                    if ((string)body["requestType"] != "PASSWORD_RESET") return Error("MISSING_REQ_TYPE");
                    if (!validEmail) return Error("INVALID_EMAIL");
                    if (account == null) return Error("EMAIL_NOT_FOUND");
                    // Only prints a line and sends no mail, so the reset cannot be completed; the
                    // real service mails a reset link to the address.
                    Console.WriteLine($"StandInServer: password reset mail for {email}");
                    return new JObject { ["kind"] = "identitytoolkit#GetOobConfirmationCodeResponse", ["email"] = email };
            }
            return null;
        }

        static JObject SignedIn(string kind, Account account, string email, bool withRegistered)
        {
            // idToken and refreshToken are random text, not a signed JWT and a usable refresh
            // token as the real service returns, so nothing can decode, verify or refresh them,
            // and expiresIn is never enforced.
            JObject answer = new JObject
            {
                ["kind"] = kind,
                ["localId"] = account.localId,
                ["email"] = email,
                ["displayName"] = string.Empty,
                ["idToken"] = RandomText(48),
                ["refreshToken"] = RandomText(48),
                ["expiresIn"] = "3600",
            };
            if (withRegistered)
                answer["registered"] = true;
            return answer;
        }

        static JObject Error(string message)
        {
            return new JObject
            {
                ["error"] = new JObject
                {
                    ["code"] = 400,
                    ["message"] = message,
                    ["errors"] = new JArray(new JObject { ["message"] = message, ["domain"] = "global", ["reason"] = "invalid" }),
                }
            };
        }

        static string Hash(string salt, string password)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(salt + password)));
        }

        static string RandomText(int bytes)
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes)).Replace('+', '-').Replace('/', '_').TrimEnd('=');
        }
    }
}
