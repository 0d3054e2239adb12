// Stand-in for the game's account and data server (the LorsaVex endpoints LorsaVexConnection and
// FGameDB call), listening on 127.0.0.1 only. Accounts and values live in memory; a path that starts
// with /sandbox/ reaches a second, separate backend (LorsaVexConnectionSettings.m_querySandboxBackend).
//
// Routes (any leading path, e.g. /lv, is the client's base path):
//   <base>/register/{register,fastregister,frozenfastregister}.php, /login/{login,sprenew}.php,
//   /recovery/forgot.php, /account/{promo.uid,linktoplat,edit,chgpwd,psw.reset.conf}.php,
//   /where/{key,udata}.php                                   (POST forms, "ver=0")
//   <base>/gdb|udb/pub|udb/pvt|stat/{logout,getter,getall,setter,where,rank,hiscores,astat}.php
//   <base>/gamedata/gamedata_{info,ad,news}.php?g=&v=|n=&ts=&p=  and other files of data/ (GET)
//   <base>/register/form.php                                 (the registration web page)
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml;

namespace CloudServer
{
    public sealed class Server : IDisposable
    {
        /// <summary>The port LorsaVexConst.kDefaultLoginServerURLBase points at.</summary>
        public const int DefaultPort = 8640;

        static readonly string[] LoginScripts =
        {
            "register/register.php", "register/fastregister.php", "register/frozenfastregister.php",
            "login/login.php", "login/sprenew.php", "recovery/forgot.php",
            "account/promo.uid.php", "account/linktoplat.php", "account/edit.php", "account/chgpwd.php",
            "account/psw.reset.conf.php", "where/key.php", "where/udata.php"
        };
        static readonly string[] HostScripts = { "logout.php", "getter.php", "getall.php", "setter.php", "where.php", "rank.php", "hiscores.php", "astat.php" };

        readonly string dataDir;
        HttpListener listener;
        Task loop;

        public readonly Backend Live = new Backend("live");
        public readonly Backend Sandbox = new Backend("sandbox");

        public int Port { get; private set; }

        /// <summary>What LorsaVexConst.kLoginServerURLBase should be set to for this server.</summary>
        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + Port + "/lv"; }
        }

        /// <param name="dataDir">Folder with gameinfo.xml, adinfo.xml, newsinfo.xml and pages; default: data/ beside the program.</param>
        public Server(string dataDir = null)
        {
            this.dataDir = dataDir ?? Path.Combine(AppContext.BaseDirectory, "data");
        }

        /// <summary>Starts listening on 127.0.0.1:port; port 0 picks a free one (see Port).</summary>
        public void Start(int port = DefaultPort)
        {
            if (listener != null)
                throw new InvalidOperationException("The server is already running.");
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            loop = Task.Run(Accept);
        }

        public void Stop()
        {
            HttpListener l = listener;
            listener = null;
            if (l == null)
                return;
            l.Close();
            try { loop.Wait(2000); } catch (AggregateException) { }
        }

        public void Dispose()
        {
            Stop();
        }

        async Task Accept()
        {
            HttpListener l = listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await l.GetContextAsync(); }
                catch (Exception) { break; }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                string body;
                byte[] bytes = null;
                string type = "text/xml; charset=utf-8";
                Respond(ctx.Request, watch, out body, ref bytes, ref type);
                if (bytes == null && body == null)
                    Write(ctx.Response, 404, Encoding.UTF8.GetBytes("Not found"), "text/plain");
                else
                    Write(ctx.Response, 200, bytes ?? Encoding.UTF8.GetBytes(body), type);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("CloudServer: " + e);
                try { Write(ctx.Response, 500, Encoding.UTF8.GetBytes("Server error"), "text/plain"); } catch (Exception) { }
            }
        }

        void Respond(HttpListenerRequest req, Stopwatch watch, out string body, ref byte[] bytes, ref string type)
        {
            body = null;
            string path = req.Url.AbsolutePath;
            Backend backend = Live;
            if (path.StartsWith("/sandbox/", StringComparison.Ordinal))
            {
                backend = Sandbox;
                path = path.Substring("/sandbox".Length);
            }
            string[] seg = path.Trim('/').Split('/');
            string file = seg[seg.Length - 1], dir = seg.Length > 1 ? seg[seg.Length - 2] : "";
            string origin = req.Url.GetLeftPart(UriPartial.Authority);
            NameValueCollection form = ReadForm(req);

            if (LoginScripts.Contains(dir + "/" + file))
            {
                string root = origin + Join(seg, seg.Length - 2);
                body = Call(backend, dir + "/" + file, form, root, watch);
            }
            else if (HostScripts.Contains(file) && (dir == "gdb" || dir == "stat" || ((dir == "pub" || dir == "pvt") && seg.Length > 2 && seg[seg.Length - 3] == "udb")))
            {
                string root = origin + Join(seg, seg.Length - (dir == "pub" || dir == "pvt" ? 3 : 2));
                body = Call(backend, file, form, root, watch);
            }
            else if (dir == "gamedata")
            {
                string root = origin + Join(seg, seg.Length - 2);
                body = GameData(file, form, root, ref bytes, ref type);
            }
            else if (dir == "register" && file == "form.php")
            {
                type = "text/html; charset=utf-8";
                body = RegistrationPage(backend, req.HttpMethod == "POST" ? form : null);
            }
        }

        string Call(Backend backend, string route, NameValueCollection form, string root, Stopwatch watch)
        {
            // The client always sends protocol version 0 (LorsaVexConnection.MakeRequest).
            Reply reply = form["ver"] != "0" ? Reply.Fail(Codes.ObsoleteProtocolVersion) : backend.Handle(route, form, new Hosts(root));
            return reply.ToXml(watch.Elapsed.TotalSeconds);
        }

        static string Join(string[] seg, int count)
        {
            return count <= 0 ? "" : "/" + string.Join("/", seg, 0, count);
        }

        static NameValueCollection ReadForm(HttpListenerRequest req)
        {
            NameValueCollection form = HttpUtility.ParseQueryString(req.Url.Query);
            if (req.HasEntityBody)
            {
                using (StreamReader r = new StreamReader(req.InputStream, Encoding.UTF8))
                    form.Add(HttpUtility.ParseQueryString(r.ReadToEnd()));
            }
            return form;
        }

        static void Write(HttpListenerResponse resp, int status, byte[] bytes, string type)
        {
            resp.StatusCode = status;
            resp.ContentType = type;
            resp.ContentLength64 = bytes.Length;
            resp.OutputStream.Write(bytes, 0, bytes.Length);
            resp.OutputStream.Close();
        }

        #region Game data (FGameDB)
        /// <summary>
        /// gamedata_info.php / gamedata_ad.php: the file, or only its &lt;v&gt; when the client already has
        /// that version. gamedata_news.php: &lt;ts&gt; (now, Unix seconds) and the newest n items newer than ts.
        /// Other names are files of the data folder. "{base}" in a file becomes this server's address.
        /// </summary>
        string GameData(string file, NameValueCollection q, string root, ref byte[] bytes, ref string type)
        {
            switch (file)
            {
                case "gamedata_info.php": return Versioned("gameinfo.xml", q["v"], root);
                case "gamedata_ad.php": return Versioned("adinfo.xml", q["v"], root);
                case "gamedata_news.php": return News(q, root);
            }
            string path = Path.Combine(dataDir, file);
            if (file.StartsWith(".", StringComparison.Ordinal) || !File.Exists(path))
                return null;
            switch (Path.GetExtension(file))
            {
                case ".png": type = "image/png"; bytes = File.ReadAllBytes(path); return null;
                case ".jpg": type = "image/jpeg"; bytes = File.ReadAllBytes(path); return null;
                case ".html": type = "text/html; charset=utf-8"; break;
            }
            return ReadData(file, root);
        }

        string ReadData(string file, string root)
        {
            string path = Path.Combine(dataDir, file);
            return File.Exists(path) ? File.ReadAllText(path).Replace("{base}", root) : null;
        }

        string Versioned(string file, string clientVersion, string root)
        {
            string text = ReadData(file, root) ?? "<r><v>0</v></r>";
            XmlDocument doc = Load(text);
            XmlNode v = doc.SelectSingleNode("/r/v");
            if (v != null && v.InnerText == clientVersion)
                return "<r><v>" + SecurityElement.Escape(v.InnerText) + "</v></r>";
            return text;
        }

        string News(NameValueCollection q, string root)
        {
            int count;
            long since;
            if (!int.TryParse(q["n"], out count) || count < 0)
                count = 5;
            if (!long.TryParse(q["ts"], out since))
                since = long.MinValue;
            XmlDocument doc = Load(ReadData("newsinfo.xml", root) ?? "<r/>");
            var items = doc.SelectNodes("/r/n").Cast<XmlElement>()
                .Select(n => { long o; return new { n, o = long.TryParse(n.GetAttribute("o"), out o) ? o : long.MinValue }; })
                .Where(x => x.o > since).OrderByDescending(x => x.o).Take(count);
            StringBuilder sb = new StringBuilder("<r><ts>").Append(DateTimeOffset.UtcNow.ToUnixTimeSeconds()).Append("</ts>");
            foreach (var x in items)
                sb.Append(x.n.OuterXml);
            return sb.Append("</r>").ToString();
        }

        static XmlDocument Load(string text)
        {
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(text);
            return doc;
        }
        #endregion

        static string RegistrationPage(Backend backend, NameValueCollection posted)
        {
            string note = "";
            if (posted != null)
            {
                Reply r = backend.RegisterPlain(posted["u"], posted["m"], posted["p"]);
                note = "<p>" + (r.Code == Codes.OperationSuccess ? "Account created. You can log in from the game." : "Not registered: " + r.Code) + "</p>";
            }
            return "<!DOCTYPE html><html><head><title>Register</title></head><body><h1>Create an account</h1>" + note +
                   "<form method=\"post\"><p>User name <input name=\"u\"></p><p>E-mail <input name=\"m\" type=\"email\"></p>" +
                   "<p>Password <input name=\"p\" type=\"password\"></p><p><button>Register</button></p></form></body></html>";
        }
    }
}
