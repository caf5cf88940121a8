// Stand-in for the servers Print2Fax talks to, which cannot be had here: the C3FaxWS fax web
// service (SOAP), the account-management web service (SOAP) and the sign-in service's
// password-grant token endpoint. It listens on 127.0.0.1 only. Users and cover pages come from a
// data file (users.xml); every accepted fax job is kept under the outbox folder with its
// recipient and files.
//   FaxServer [port] [data file] [outbox folder]
// Paths: /c3faxws, /acctmgmt, /token.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace FaxServer
{
    public class Server : IDisposable
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace FaxNs = "urn:C3FaxWS";
        private static readonly XNamespace AccountNs = "urn:AccountManagement";

        private readonly HttpListener listener = new HttpListener();
        private readonly XDocument data;
        private readonly string outbox;
        private readonly ConcurrentDictionary<string, int> issuedTokens = new ConcurrentDictionary<string, int>();
        private int nextJobId;

        public Server(int port, string dataFile, string outbox)
        {
            data = XDocument.Load(dataFile);
            this.outbox = outbox;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8088;
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.xml");
            string outbox = args.Length > 2 ? args[2] : Path.Combine(Directory.GetCurrentDirectory(), "outbox");
            using (var server = new Server(port, dataFile, outbox))
            {
                server.Start();
                Console.WriteLine("Fax server stand-in listening on http://127.0.0.1:{0}/ (outbox {1})", port, outbox);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            int status = 200;
            string contentType = "text/xml; charset=utf-8";
            string answer;
            try
            {
                string path = context.Request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant();
                if (path == "/token")
                {
                    contentType = "application/json";
                    answer = Token(HttpUtility.ParseQueryString(body), out status);
                }
                else
                {
                    XElement call = XDocument.Parse(body).Root.Element(Soap + "Body").Elements().First();
                    string bearer = (context.Request.Headers["Authorization"] ?? "").Replace("Bearer ", "");
                    XElement result = path == "/c3faxws" ? Fax(call, bearer) : Account(call, bearer);
                    answer = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", result))).ToString();
                }
            }
            catch (Exception ex)
            {
                status = 500;
                answer = new XElement(Soap + "Envelope", new XElement(Soap + "Body", new XElement(Soap + "Fault",
                    new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.Message)))).ToString();
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private XElement FindUser(string name, string password)
        {
            return data.Root.Elements("User").FirstOrDefault(u => (string)u.Attribute("Name") == name && (password == null || (string)u.Attribute("Password") == password));
        }

        /// <summary>
        /// Password grant: an unsigned JWT carrying the user's customer id, or 400 for a wrong password.
        /// </summary>
        private string Token(System.Collections.Specialized.NameValueCollection form, out int status)
        {
            XElement user = FindUser(form["username"], form["password"] ?? "");
            // A grant_type other than password also gets invalid_grant here, with the
            // wrong-password text. The OAuth 2.0 token endpoint names unsupported_grant_type for
            // that case.
            if (user == null || form["grant_type"] != "password")
            {
                status = 400;
                return "{\"error\":\"invalid_grant\",\"error_description\":\"The user name or password is incorrect.\"}";
            }
            status = 200;
            int customerId = (int)user.Attribute("CustomerId");
            string header = Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}");
            // The token carries an exp claim one hour ahead, which JWT consumers must refuse to
            // accept after that time. This stub never checks it: Fax and Account look the bearer
            // up in issuedTokens by the whole string only, so an issued token stays accepted until
            // the process ends.
            long expires = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds();
            string payload = Base64Url("{\"sub\":\"" + (string)user.Attribute("Name") + "\",\"ctOwnerCustomerId\":\"" + customerId + "\",\"exp\":" + expires + ",\"jti\":\"" + Guid.NewGuid().ToString("N") + "\"}");
            string token = header + "." + payload + ".";
            issuedTokens[token] = customerId;
            return "{\"access_token\":\"" + token + "\",\"token_type\":\"Bearer\",\"expires_in\":3600}";
        }

        private static string Base64Url(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private XElement Fax(XElement call, string bearer)
        {
            XElement user = FindUser((string)call.Element(FaxNs + "userName"), (string)call.Element(FaxNs + "password") ?? "");
            int customerId;
            if (call.Name.LocalName == "GetFaxCoverList")
            {
                var covers = user == null ? new XElement[0] : CoverPages(user).Select(c => new XElement(FaxNs + "FaxCover",
                    new XElement(FaxNs + "CoverId", (string)c.Attribute("Id")), new XElement(FaxNs + "CoverName", (string)c.Attribute("Name"))));
                return new XElement(FaxNs + "GetFaxCoverListResponse",
                    new XElement(FaxNs + "GetFaxCoverListResult", user != null),
                    new XElement(FaxNs + "covers", covers),
                    Error(FaxNs, user == null ? 401 : 0, user == null ? "Invalid user name or password" : "Success"));
            }

            var files = call.Element(FaxNs + "files")?.Elements(FaxNs + "FaxJobFile").ToList() ?? new List<XElement>();
            var recipients = call.Element(FaxNs + "recipients")?.Elements(FaxNs + "FaxJobRecipient").ToList() ?? new List<XElement>();
            int code = 0;
            string message = "Success";
            if (user == null)
            {
                code = 401; message = "Invalid user name or password";
            }
            else if (!issuedTokens.TryGetValue(bearer, out customerId) || customerId != (int)user.Attribute("CustomerId"))
            {
                code = -10222; message = "Access token is not valid";
            }
            else if (files.Count == 0 || recipients.Count == 0)
            {
                code = 400; message = files.Count == 0 ? "No files to fax" : "No recipients";
            }

            var jobIds = new XElement(FaxNs + "faxJobIds");
            if (code == 0)
            {
                foreach (XElement recipient in recipients)
                {
                    string jobId = (int)user.Attribute("CustomerId") + "-" + Interlocked.Increment(ref nextJobId).ToString("D6");
                    string folder = Path.Combine(outbox, jobId);
                    Directory.CreateDirectory(folder);
                    new XElement("Job", new XAttribute("Id", jobId), new XAttribute("User", (string)user.Attribute("Name")),
                        Strip(call.Element(FaxNs + "faxJob")), Strip(recipient)).Save(Path.Combine(folder, "job.xml"));
                    foreach (XElement file in files)
                    {
                        File.WriteAllBytes(Path.Combine(folder, "file" + (string)file.Element(FaxNs + "FileIndex") + "." + (string)file.Element(FaxNs + "FileTypeId")),
                            Convert.FromBase64String((string)file.Element(FaxNs + "FileData") ?? ""));
                    }
                    jobIds.Add(new XElement(FaxNs + "FaxJobId", new XElement(FaxNs + "JobId", jobId)));
                }
            }
            return new XElement(FaxNs + "SendFaxExResponse", new XElement(FaxNs + "SendFaxExResult", code == 0), jobIds,
                new XElement(FaxNs + "timeToFreePort", 0), Error(FaxNs, code, message));
        }

        private static XElement Strip(XElement element)
        {
            return new XElement(element.Name.LocalName, element.Elements().Select(e => new XElement(e.Name.LocalName, e.Value)));
        }

        private static XElement Error(XNamespace ns, int code, string message)
        {
            return new XElement(ns + "error", new XElement(ns + "ErrorCode", code), new XElement(ns + "ErrorString", message));
        }

        private IEnumerable<XElement> CoverPages(XElement user)
        {
            return data.Root.Elements("CoverPage").Where(c => c.Attribute("CustomerId") == null || (string)c.Attribute("CustomerId") == (string)user.Attribute("CustomerId"));
        }

        private XElement Account(XElement call, string bearer)
        {
            XElement request = call.Element(AccountNs + "request");
            XElement authentication = request.Element(AccountNs + "Authentication");
            string name = (string)authentication?.Element(AccountNs + "Username");
            string method = call.Name.LocalName;
            XElement user;
            int customerId;
            if (method == "Authenticate")
            {
                user = FindUser(name, (string)authentication?.Element(AccountNs + "Password") ?? "");
            }
            else
            {
                user = FindUser(name, null);
                if (user != null && (!issuedTokens.TryGetValue(bearer, out customerId) || customerId != (int)user.Attribute("CustomerId")
                    || (string)request.Element(AccountNs + "CustomerId") != (string)user.Attribute("CustomerId")))
                {
                    user = null;
                }
            }

            var result = new XElement(AccountNs + (method + "Result"),
                new XElement(AccountNs + "Success", user != null),
                new XElement(AccountNs + "Code", user == null ? -10222 : 0),
                new XElement(AccountNs + "Message", user == null ? "Not authorized" : "Success"));
            if (user != null && method == "Authenticate")
            {
                result.Add(new XElement(AccountNs + "ID", (string)user.Attribute("CustomerId")));
            }
            else if (user != null && method == "GetUserAccount")
            {
                XElement cover = CoverPages(user).FirstOrDefault(c => (string)c.Attribute("Id") == (string)user.Attribute("DefaultCoverPage"));
                result.Add(new XElement(AccountNs + "UserAccount",
                    new XElement(AccountNs + "DepartmentName", (string)user.Attribute("Department")),
                    new XElement(AccountNs + "Contact",
                        new XElement(AccountNs + "FirstName", (string)user.Attribute("FirstName")),
                        new XElement(AccountNs + "LastName", (string)user.Attribute("LastName")),
                        new XElement(AccountNs + "FaxPhone", (string)user.Attribute("Fax")),
                        new XElement(AccountNs + "VoicePhone", (string)user.Attribute("Phone"))),
                    new XElement(AccountNs + "OutboundDefaults", new XElement(AccountNs + "CoverPage",
                        new XElement(AccountNs + "Id", (string)cover?.Attribute("Id") ?? "0"),
                        new XElement(AccountNs + "CoverPageId", (string)cover?.Attribute("Id") ?? "0"),
                        new XElement(AccountNs + "Name", (string)cover?.Attribute("Name"))))));
            }
            else if (user != null && method == "ListCoverPages")
            {
                result.Add(new XElement(AccountNs + "CoverPageList", CoverPages(user).Select(c => new XElement(AccountNs + "CoverPageItem",
                    new XElement(AccountNs + "Id", (string)c.Attribute("Id")),
                    new XElement(AccountNs + "CoverPageId", (string)c.Attribute("Id")),
                    new XElement(AccountNs + "Name", (string)c.Attribute("Name")),
                    new XElement(AccountNs + "OwnerType", (string)c.Attribute("OwnerType"))))));
            }
            return new XElement(AccountNs + (method + "Response"), result);
        }
    }
}
