// Stand-in for the game's account and data server: accounts, sessions, stored game data,
// leaderboards and anonymous stats of one backend (live or sandbox), all in memory.
// It sends no mail (messages go to Outbox and the console), knows no promo code, verifies no
// social platform and no store receipt: it grants nothing.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace CloudServer
{
    /// <summary>
    /// Keeps accounts, login sessions, per-user game data, anonymous stat counters and sent mail in
    /// memory, and each public method that reads or changes them takes the one lock. Handle maps a
    /// route to its handler. A login drops the user's earlier sessions and issues three tokens, one
    /// each for the game, gpub and gpvt kinds. The getter, getall and setter routes then accept
    /// only the token whose kind matches the scope named by g. Set merges each datum into the
    /// stored one with the same key, key id and value type. The leaderboard routes rank every
    /// user's stored key id -1 Score value for a key.
    /// </summary>
    public sealed class Mail
    {
        public string To;
        public string Subject;
        public string Body;
    }

    public sealed class Backend
    {
        sealed class Account
        {
            public string Uid, Alias, Mail, PasswordHash, TempPasswordHash;
            public bool DefaultMail, ChosenPassword;
        }

        sealed class Session
        {
            public string Uid, Game, Kind;
        }

        sealed class Datum
        {
            public long UniqId, Ts;
            public int KeyId, KeyTypeMask, ValueType, SetMode, MergeMode;
            public string Key, Value;
        }

        sealed class Stat
        {
            public long Count, Sum;
        }

        // GDBKeyType bits as GameDatum.GDBKeyTypes2PropagationMask sends them.
        const int ScoreBit = 1 << 1, StatBit = 1 << 2;
        const int ValueString = 0, ValueInt = 1;

        static readonly Regex AliasRule = new Regex("^[A-Za-z0-9]{1,32}$");
        static readonly Regex MailRule = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        readonly object gate = new object();
        readonly List<Account> accounts = new List<Account>();
        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        readonly Dictionary<string, Dictionary<string, List<Datum>>> data = new Dictionary<string, Dictionary<string, List<Datum>>>();
        readonly Dictionary<string, Stat> stats = new Dictionary<string, Stat>();
        readonly List<Mail> outbox = new List<Mail>();
        long nextUid = 1000, nextUniqId = 1;

        public readonly string Name;

        public Backend(string name)
        {
            Name = name;
        }

        #region For tests and the console
        public IReadOnlyList<Mail> Outbox
        {
            get { lock (gate) { return outbox.ToList(); } }
        }

        public long StatCount(string game, string key)
        {
            lock (gate) { Stat s; return stats.TryGetValue(game + "\n" + key, out s) ? s.Count : 0; }
        }

        public string UserIdOf(string aliasOrMail)
        {
            lock (gate) { Account a = Find(aliasOrMail); return a == null ? null : a.Uid; }
        }

        /// <summary>The stored master value of a key (key id -1) in a scope ("gpub", "gpvt" or the game id).</summary>
        public string StoredValue(string uid, string scope, string key)
        {
            lock (gate)
            {
                Datum d = Scope(uid, scope, false).FirstOrDefault(x => x.Key == key && x.KeyId == -1);
                return d == null ? null : d.Value;
            }
        }
        #endregion

        public Reply Handle(string route, NameValueCollection f, Hosts hosts)
        {
            lock (gate)
            {
                switch (route)
                {
                    case "register/register.php": return Register(f["u"], f["m"], f["p"]);
                    case "register/frozenfastregister.php": return FastRegister(f["u"]);
                    case "register/fastregister.php": return f["sp"] != null ? SocialRefused(f) : FastRegister(f["u"]);
                    case "login/sprenew.php": return SocialRefused(f);
                    case "login/login.php": return Login(f, hosts);
                    case "recovery/forgot.php": return Forgot(f);
                    case "account/promo.uid.php": return Promo(f);
                    case "account/linktoplat.php": return LinkToPlatform(f);
                    case "account/edit.php": return Edit(f);
                    case "account/chgpwd.php": return ChangePassword(f);
                    case "account/psw.reset.conf.php": return PasswordReset(f);
                    case "where/key.php": return WhereKey(f, hosts);
                    case "where/udata.php": return WhereUserData(f, hosts);
                    case "where.php": return WhereKey(f, hosts);
                    case "logout.php": return Logout(f);
                    case "getter.php": return Get(f, true);
                    case "getall.php": return Get(f, false);
                    case "setter.php": return Set(f);
                    case "astat.php": return AnonymousStat(f);
                    case "rank.php": return Rank(f);
                    case "hiscores.php": return HighScores(f);
                    default: return Reply.Fail(Codes.BadRequest);
                }
            }
        }

        #region Accounts
        /// <summary>The registration web form: same rules as register.php, the password hashed here as the client does.</summary>
        public Reply RegisterPlain(string alias, string mail, string password)
        {
            lock (gate)
            {
                return Register(alias, mail, string.IsNullOrEmpty(password) ? null : Sha256Hex(password));
            }
        }

        Reply Register(string alias, string mail, string hash)
        {
            if (string.IsNullOrEmpty(alias) || string.IsNullOrEmpty(mail) || string.IsNullOrEmpty(hash))
                return Reply.Fail(Codes.RegistrationDataIncorrect);
            if (!AliasRule.IsMatch(alias))
                return Reply.Fail(Codes.InvalidUserAlias);
            if (!MailRule.IsMatch(mail))
                return Reply.Fail(Codes.InvalidEmailAddress);
            if (FindByAlias(alias) != null)
                return Reply.Fail(Codes.UnavailableUserAlias);
            if (FindByMail(mail) != null)
                return Reply.Fail(Codes.UnavailableEmailAddress);
            accounts.Add(new Account { Uid = (nextUid++).ToString(CultureInfo.InvariantCulture), Alias = alias, Mail = mail, PasswordHash = hash.ToLowerInvariant(), ChosenPassword = true });
            return Reply.Ok();
        }

        /// <summary>
        /// A fast account: id "F&lt;n&gt;", a free alias made from the wanted one, a generated password
        /// (its hash is returned as pwd) and a generated default mail, which the client recognises by its form.
        /// </summary>
        Reply FastRegister(string wantedAlias)
        {
            if (string.IsNullOrEmpty(wantedAlias))
                return Reply.Fail(Codes.RegistrationDataIncorrect);
            string stem = new string(wantedAlias.Where(c => c < 128 && char.IsLetterOrDigit(c)).ToArray());
            if (stem.Length == 0)
                stem = "Player";
            if (stem.Length > 24)
                stem = stem.Substring(0, 24);
            string alias = stem;
            for (int n = 2; FindByAlias(alias) != null; n++)
                alias = stem + n.ToString(CultureInfo.InvariantCulture);
            string uid = "F" + (nextUid++).ToString(CultureInfo.InvariantCulture);
            string hash = RandomHex(32);
            accounts.Add(new Account { Uid = uid, Alias = alias, Mail = uid + "@dorvelin.it", DefaultMail = true, PasswordHash = hash });
            return Reply.Ok().Row("uid", uid, "ua", alias, "pwd", hash);
        }

        // No social platform stands behind this server, so no identity signature can be checked.
        Reply SocialRefused(NameValueCollection f)
        {
            return Reply.Fail(Codes.AuthenticationFailed);
        }

        Reply Login(NameValueCollection f, Hosts hosts)
        {
            Account a = Find(f["u"]);
            if (a == null || !PasswordMatches(a, f["p"], f["tp"] == "1"))
                return Reply.Fail(Codes.AuthenticationFailed);
            // One session per user: a new login ends the sessions of earlier logins.
            foreach (string old in sessions.Where(kv => kv.Value.Uid == a.Uid).Select(kv => kv.Key).ToList())
                sessions.Remove(old);
            string game = f["g"] ?? "";
            string at = NewSession(a.Uid, game, "game"), pubat = NewSession(a.Uid, game, "gpub"), pvtat = NewSession(a.Uid, game, "gpvt");
            return Reply.Ok().Row(
                "url", hosts.GameDB, "at", at,
                "puburl", hosts.PublicDB, "pubat", pubat,
                "pvturl", hosts.PrivateDB, "pvtat", pvtat,
                "uid", a.Uid, "ua", a.Alias, "uml", a.Mail,
                "hasp", a.ChosenPassword ? "1" : "0",
                "hastp", a.TempPasswordHash != null ? "1" : "0");
        }

        Reply Logout(NameValueCollection f)
        {
            Session s;
            string at = f["at"];
            if (at != null && sessions.TryGetValue(at, out s) && s.Uid == f["u"])
            {
                foreach (string old in sessions.Where(kv => kv.Value.Uid == s.Uid).Select(kv => kv.Key).ToList())
                    sessions.Remove(old);
            }
            return Reply.Ok();
        }

        Reply Forgot(NameValueCollection f)
        {
            if (f["a"] == "fu")
            {
                string mail = f["m"];
                List<Account> found = accounts.Where(x => !x.DefaultMail && string.Equals(x.Mail, mail, StringComparison.OrdinalIgnoreCase)).ToList();
                if (found.Count == 0)
                    return Reply.Fail(Codes.InvalidEmailAddress);
                Send(mail, "Your user names", string.Join(", ", found.Select(x => x.Alias)));
                return Reply.Ok();
            }
            if (f["a"] == "fp")
            {
                Account a = Find(f["u"]);
                if (a == null)
                    return Reply.Fail(Codes.RegistrationRequired);
                if (a.DefaultMail)
                    return Reply.Fail(Codes.InvalidEmailAddress);
                SendTemporaryPassword(a);
                return Reply.Ok();
            }
            return Reply.Fail(Codes.BadRequest);
        }

        // The server knows no promo code, so every code is refused.
        Reply Promo(NameValueCollection f)
        {
            if (FindById(f["u"]) == null)
                return Reply.Fail(Codes.RegistrationRequired);
            return Reply.Fail(Codes.OperationFailed);
        }

        Reply LinkToPlatform(NameValueCollection f)
        {
            Account a = Find(f["u"]);
            if (a == null || !PasswordMatches(a, f["p"], f["tp"] == "1"))
                return Reply.Fail(Codes.AuthenticationFailed);
            return Reply.Fail(Codes.OperationFailed);
        }

        Reply Edit(NameValueCollection f)
        {
            Account a = Find(f["u"]);
            if (a == null || !PasswordMatches(a, f["p"], f["tp"] == "1"))
                return Reply.Fail(Codes.AuthenticationFailed);
            if (f["a"] == "ca")
            {
                string alias = f["ua"];
                if (string.IsNullOrEmpty(alias) || !AliasRule.IsMatch(alias))
                    return Reply.Fail(Codes.InvalidUserAlias);
                Account other = FindByAlias(alias);
                if (other != null && other != a)
                    return Reply.Fail(Codes.UnavailableUserAlias);
                a.Alias = alias;
                return Reply.Ok();
            }
            if (f["a"] == "cm")
            {
                return SetMail(a, f["m"]) ?? Reply.Ok();
            }
            return Reply.Fail(Codes.BadRequest);
        }

        Reply ChangePassword(NameValueCollection f)
        {
            Account a = Find(f["u"]);
            if (a == null || !PasswordMatches(a, f["p"], f["tp"] == "1"))
                return Reply.Fail(Codes.AuthenticationFailed);
            if (string.IsNullOrEmpty(f["np"]))
                return Reply.Fail(Codes.BadRequest);
            a.PasswordHash = f["np"].ToLowerInvariant();
            a.TempPasswordHash = null;
            a.ChosenPassword = true;
            return Reply.Ok();
        }

        /// <summary>Password reset for a logged-in user: a temporary password goes to the account's mail (or the one given if it has none).</summary>
        Reply PasswordReset(NameValueCollection f)
        {
            Account a = Find(f["u"]);
            if (a == null || !PasswordMatches(a, f["p"], f["tp"] == "1"))
                return Reply.Fail(Codes.AuthenticationFailed);
            if (a.DefaultMail)
            {
                if (string.IsNullOrEmpty(f["m"]))
                    return Reply.Fail(Codes.InvalidEmailAddress);
                Reply r = SetMail(a, f["m"]);
                if (r != null)
                    return r;
            }
            SendTemporaryPassword(a);
            return Reply.Ok();
        }

        Reply SetMail(Account a, string mail)
        {
            if (string.IsNullOrEmpty(mail) || !MailRule.IsMatch(mail))
                return Reply.Fail(Codes.InvalidEmailAddress);
            Account other = FindByMail(mail);
            if (other != null && other != a)
                return Reply.Fail(Codes.UnavailableEmailAddress);
            a.Mail = mail;
            a.DefaultMail = false;
            return null;
        }

        void SendTemporaryPassword(Account a)
        {
            string temp = RandomHex(5);
            a.TempPasswordHash = Sha256Hex(temp);
            Send(a.Mail, "Your temporary password", "User " + a.Alias + ": temporary password " + temp);
        }

        void Send(string to, string subject, string body)
        {
            outbox.Add(new Mail { To = to, Subject = subject, Body = body });
            Console.WriteLine("[{0}] mail to {1}: {2}: {3}", Name, to, subject, body);
        }

        bool PasswordMatches(Account a, string hash, bool temporary)
        {
            string expected = temporary ? a.TempPasswordHash : a.PasswordHash;
            return !string.IsNullOrEmpty(hash) && expected != null && string.Equals(expected, hash, StringComparison.OrdinalIgnoreCase);
        }

        Account Find(string u)
        {
            return string.IsNullOrEmpty(u) ? null : (FindById(u) ?? FindByAlias(u) ?? FindByMail(u));
        }

        Account FindById(string uid)
        {
            return accounts.FirstOrDefault(x => x.Uid == uid);
        }

        Account FindByAlias(string alias)
        {
            return accounts.FirstOrDefault(x => string.Equals(x.Alias, alias, StringComparison.OrdinalIgnoreCase));
        }

        Account FindByMail(string mail)
        {
            return accounts.FirstOrDefault(x => string.Equals(x.Mail, mail, StringComparison.OrdinalIgnoreCase));
        }

        string NewSession(string uid, string game, string kind)
        {
            string token = RandomHex(16);
            sessions[token] = new Session { Uid = uid, Game = game, Kind = kind };
            return token;
        }
        #endregion

        #region Where
        Reply WhereKey(NameValueCollection f, Hosts hosts)
        {
            int mask;
            int.TryParse(f["t"], NumberStyles.Integer, CultureInfo.InvariantCulture, out mask);
            string host = (mask & StatBit) != 0 ? hosts.Stats : hosts.GameDB;
            List<string> pairs = new List<string>();
            for (int i = 0; f["d[" + i + "]"] != null; i++)
            {
                pairs.Add(f["d[" + i + "]"]);
                pairs.Add(host);
            }
            if (pairs.Count == 0)
                return Reply.Fail(Codes.BadRequest);
            return Reply.Ok().Row(pairs.ToArray());
        }

        Reply WhereUserData(NameValueCollection f, Hosts hosts)
        {
            Account a = FindById(f["u"]);
            if (a == null)
                return Reply.Fail(Codes.OperationFailed);
            return Reply.Ok().Row(a.Uid, hosts.GameDB);
        }
        #endregion

        #region Game data
        // The scope a request names with "g": "gpub", "gpvt" or the game id; its token must be the
        // user's token of that kind.
        bool Authorised(NameValueCollection f)
        {
            Session s;
            string at = f["at"], g = f["g"];
            if (string.IsNullOrEmpty(at) || string.IsNullOrEmpty(g) || !sessions.TryGetValue(at, out s) || s.Uid != f["u"])
                return false;
            return s.Kind == (g == "gpub" || g == "gpvt" ? g : "game");
        }

        List<Datum> Scope(string uid, string scope, bool create)
        {
            Dictionary<string, List<Datum>> scopes;
            if (!data.TryGetValue(uid ?? "", out scopes))
            {
                if (!create)
                    return new List<Datum>();
                data[uid] = scopes = new Dictionary<string, List<Datum>>();
            }
            List<Datum> list;
            if (!scopes.TryGetValue(scope ?? "", out list))
            {
                list = new List<Datum>();
                if (create)
                    scopes[scope] = list;
            }
            return list;
        }

        Reply Get(NameValueCollection f, bool onlyListedKeys)
        {
            if (string.IsNullOrEmpty(f["g"]))
                return Reply.Fail(Codes.BadRequest);
            if (!Authorised(f))
                return Reply.Fail(Codes.LoginRequired);
            int type;
            if (!int.TryParse(f["t"], NumberStyles.Integer, CultureInfo.InvariantCulture, out type))
                return Reply.Fail(Codes.BadRequest);
            HashSet<string> keys = null;
            if (onlyListedKeys)
            {
                keys = new HashSet<string>();
                for (int i = 0; f["d[" + i + "]"] != null; i++)
                    keys.Add(f["d[" + i + "]"]);
            }
            Reply r = Reply.Ok();
            foreach (Datum d in Scope(f["u"], f["g"], false))
            {
                if (d.ValueType != type || (keys != null && !keys.Contains(d.Key)))
                    continue;
                r.Row("uniqid", Str(d.UniqId), "key", d.Key, "value", d.Value, "value_type", Str(d.ValueType),
                      "setmode", Str(d.SetMode), "mergemode", Str(d.MergeMode), "key_id", Str(d.KeyId), "ts", Str(d.Ts));
            }
            return r;
        }

        /// <summary>
        /// Stores d[i][kid|k|kt|v|vt|sm|mm] per (key, key id, value type). The merge mode decides whether
        /// a value replaces the stored one: IfBigger/Default keep the larger, IfSmaller the smaller,
        /// Always/AlwaysAdd take the new one. For Add and the Append modes the client sends the value it has
        /// already summed up (GameDatum.DoMerge), so the sent value is stored as it is, under its own key id.
        /// A datum carrying a store receipt is a purchase claim; no store can verify it here, so the request is refused.
        /// </summary>
        Reply Set(NameValueCollection f)
        {
            if (string.IsNullOrEmpty(f["g"]))
                return Reply.Fail(Codes.BadRequest);
            if (!Authorised(f))
                return Reply.Fail(Codes.LoginRequired);
            List<Datum> incoming = new List<Datum>();
            for (int i = 0; f["d[" + i + "][k]"] != null; i++)
            {
                string p = "d[" + i + "]";
                if (f[p + "[rcpt]"] != null || f[p + "[pid]"] != null || f[p + "[store]"] != null)
                    return Reply.Fail(Codes.OperationFailed);
                Datum d = new Datum { Key = f[p + "[k]"], Value = f[p + "[v]"] ?? "" };
                if (!Int(f[p + "[kid]"], out d.KeyId) || !Int(f[p + "[kt]"], out d.KeyTypeMask) || !Int(f[p + "[vt]"], out d.ValueType)
                    || !Int(f[p + "[sm]"], out d.SetMode) || !Int(f[p + "[mm]"], out d.MergeMode) || d.Key.Length == 0
                    || (d.ValueType != ValueString && d.ValueType != ValueInt))
                    return Reply.Fail(Codes.BadRequest);
                long n;
                if (d.ValueType == ValueInt && !long.TryParse(d.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
                    return Reply.Fail(Codes.BadRequest);
                if (d.Key != "rst")
                    incoming.Add(d);
            }
            if (incoming.Count == 0)
                return Reply.Fail(Codes.BadRequest);
            List<Datum> list = Scope(f["u"], f["g"], true);
            foreach (Datum d in incoming)
            {
                Datum old = list.FirstOrDefault(x => x.Key == d.Key && x.KeyId == d.KeyId && x.ValueType == d.ValueType);
                if (old == null)
                {
                    d.UniqId = nextUniqId++;
                    d.Ts = Now();
                    list.Add(d);
                    continue;
                }
                int c = Compare(d.ValueType, d.Value, old.Value);
                bool take = d.MergeMode == 1 || d.MergeMode == 3 ? c > 0 : d.MergeMode == 2 ? c < 0 : true;
                old.KeyTypeMask = d.KeyTypeMask;
                old.SetMode = d.SetMode;
                old.MergeMode = d.MergeMode;
                if (take && c != 0)
                {
                    old.Value = d.Value;
                    old.Ts = Now();
                }
            }
            return Reply.Ok();
        }

        /// <summary>Anonymous stat: counted and, for numbers, summed per game and key.</summary>
        Reply AnonymousStat(NameValueCollection f)
        {
            string game = f["g"], key = f["d[0][k]"];
            int mask, vt;
            if (string.IsNullOrEmpty(game) || string.IsNullOrEmpty(key) || !Int(f["d[0][kt]"], out mask) || (mask & StatBit) == 0)
                return Reply.Fail(Codes.BadRequest);
            Stat s;
            if (!stats.TryGetValue(game + "\n" + key, out s))
                stats[game + "\n" + key] = s = new Stat();
            s.Count++;
            long v;
            if (Int(f["d[0][vt]"], out vt) && vt == ValueInt && long.TryParse(f["d[0][v]"], NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
                s.Sum += v;
            return Reply.Ok();
        }
        #endregion

        #region Leaderboards
        sealed class Entry
        {
            public string Uid, Alias;
            public long Value, Ts;
        }

        /// <summary>
        /// The master Score values (key id -1) of key k in game g, in the time window tm/ts, sorted by o
        /// (0 ascending, 1 descending), earlier entries first on equal values.
        /// </summary>
        List<Entry> Board(NameValueCollection f)
        {
            int order, tm, ts;
            Int(f["o"], out order);
            Int(f["tm"], out tm);
            Int(f["ts"], out ts);
            long since = WindowStart(tm, ts);
            string game = f["g"] ?? "", key = f["k"] ?? "";
            List<Entry> board = new List<Entry>();
            foreach (KeyValuePair<string, Dictionary<string, List<Datum>>> user in data)
            {
                List<Datum> list;
                if (!user.Value.TryGetValue(game, out list))
                    continue;
                Datum d = list.FirstOrDefault(x => x.Key == key && x.KeyId == -1 && x.ValueType == ValueInt && (x.KeyTypeMask & ScoreBit) != 0);
                long v;
                if (d == null || d.Ts < since || !long.TryParse(d.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
                    continue;
                Account a = FindById(user.Key);
                board.Add(new Entry { Uid = user.Key, Alias = a != null ? a.Alias : user.Key, Value = v, Ts = d.Ts });
            }
            board.Sort((x, y) => { int c = order == 1 ? y.Value.CompareTo(x.Value) : x.Value.CompareTo(y.Value); return c != 0 ? c : x.Ts.CompareTo(y.Ts); });
            return board;
        }

        Reply HighScores(NameValueCollection f)
        {
            int start, range;
            if (!Int(f["s"], out start) || !Int(f["r"], out range) || start < 0 || range < 0)
                return Reply.Fail(Codes.BadRequest);
            List<Entry> board = Board(f);
            Reply r = Reply.Ok();
            for (int i = start; i < board.Count && i < start + range; i++)
                AddRank(r, i + 1, board[i]);
            return r;
        }

        /// <summary>The user's place with value v and up to er entries above and below it.</summary>
        Reply Rank(NameValueCollection f)
        {
            int range, order;
            long value;
            if (!Int(f["er"], out range) || range < 0 || !long.TryParse(f["v"], NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                return Reply.Fail(Codes.BadRequest);
            Int(f["o"], out order);
            string uid = f["u"];
            Account a = FindById(uid);
            if (a == null)
                return Reply.Fail(Codes.LoginRequired);
            List<Entry> board = Board(f);
            board.RemoveAll(e => e.Uid == uid);
            int at = board.FindIndex(e => order == 1 ? e.Value < value : e.Value > value);
            if (at < 0)
                at = board.Count;
            board.Insert(at, new Entry { Uid = uid, Alias = a.Alias, Value = value });
            Reply r = Reply.Ok();
            for (int i = Math.Max(0, at - range); i < board.Count && i <= at + range; i++)
                AddRank(r, i + 1, board[i]);
            return r;
        }

        static void AddRank(Reply r, int rank, Entry e)
        {
            r.Row("rank", Str(rank), "user_id", e.Uid, "user_alias", e.Alias, "value", Str(e.Value));
        }

        /// <summary>LDBTimeMode This(0)/Past(1) with LDBTimeScope Always(0)/Hour/Day/Week/Month, in GameDatum timestamp seconds.</summary>
        static long WindowStart(int mode, int scope)
        {
            DateTime now = DateTime.UtcNow, start;
            bool past = mode == 1;
            switch (scope)
            {
                case 1: start = past ? now.AddHours(-1) : new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Utc); break;
                case 2: start = past ? now.AddDays(-1) : now.Date; break;
                case 3: start = past ? now.AddDays(-7) : now.Date.AddDays(-(((int)now.DayOfWeek + 6) % 7)); break;
                case 4: start = past ? now.AddMonths(-1) : new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc); break;
                default: start = DateTime.MinValue; break;
            }
            return start.Ticks / TimeSpan.TicksPerSecond;
        }
        #endregion

        #region Helpers
        // Seconds since DateTime.MinValue, as GameDatum.NewTimestampInSeconds counts.
        static long Now()
        {
            return DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond;
        }

        static int Compare(int valueType, string a, string b)
        {
            long x, y;
            if (valueType == ValueInt && long.TryParse(a, NumberStyles.Integer, CultureInfo.InvariantCulture, out x)
                && long.TryParse(b, NumberStyles.Integer, CultureInfo.InvariantCulture, out y))
                return x.CompareTo(y);
            return string.CompareOrdinal(a, b);
        }

        static bool Int(string s, out int v)
        {
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
        }

        static string Str(long v)
        {
            return v.ToString(CultureInfo.InvariantCulture);
        }

        static string RandomHex(int bytes)
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
        }

        /// <summary>The client's LorsaVexSecurity.PasswordHash: SHA-256 of the UTF-8 text, lower-case hex.</summary>
        public static string Sha256Hex(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
        #endregion
    }

    /// <summary>The URLs of this server's data hosts, built from the address a request came in on.</summary>
    public sealed class Hosts
    {
        public string GameDB, PublicDB, PrivateDB, Stats;

        public Hosts(string root)
        {
            GameDB = root + "/gdb";
            PublicDB = root + "/udb/pub";
            PrivateDB = root + "/udb/pvt";
            Stats = root + "/stat";
        }
    }
}
