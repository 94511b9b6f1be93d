// Stand-in for the Fennera platform web API: its data (data.json), accounts, tokens, portal sessions and ticket counters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FenneraServer
{
    public class Chat { public string Id; public string Title; public bool Active; }
    public class Account { public string Username; public string Password; public string Alias; public List<Chat> Chats = new List<Chat>(); }
    public class Queue { public int ID; public string Codice; public string Descrizione; public bool Enabled; public Dictionary<string, string> Hours = new Dictionary<string, string>(); }
    public class Booking { public int CodPrenot; public string IDRichEsami; public string Patient; public string Date; public List<string> Exams = new List<string>(); }
    public class PtAnswer { public string Description; public bool HasDetailQuestion; public bool Refuse; }
    public class PtQuestion { public string Title; public bool MutualAnswers; public List<PtAnswer> Answers = new List<PtAnswer>(); public PtQuestion DetailQuestion; }
    public class PreTriageData { public string RefuseReason; public List<PtQuestion> Questions = new List<PtQuestion>(); }

    public class FenneraData
    {
        public string FacilityName = "Fennera";
        public int PortalSessionMinutes = 30;
        public List<Account> Operators = new List<Account>();
        public List<Account> Patients = new List<Account>();
        public Dictionary<string, string> UploadOptions = new Dictionary<string, string>();
        public List<JObject> Services = new List<JObject>();
        public List<Queue> Queues = new List<Queue>();
        public PreTriageData PreTriage = new PreTriageData();
        public List<Booking> Bookings = new List<Booking>();
        public List<JObject> Birthplaces = new List<JObject>();
    }

    public class TokenRecord { public string User; public string Device; public string Token; public DateTime Issued; }
    public class SessionRecord { public string Id; public string User; public string Role; public DateTime Expires; }
    public class Counter { public string Day; public int Last; }
    public class PlatformState
    {
        public List<TokenRecord> Tokens = new List<TokenRecord>();
        public List<SessionRecord> Sessions = new List<SessionRecord>();
        public Dictionary<int, Counter> Tickets = new Dictionary<int, Counter>();
    }

    public class Caller { public bool IsClientApp; public Account Account; public string Role; public string Token; }

    public sealed class Platform
    {
        public readonly FenneraData Data;
        public readonly string Storage;
        public readonly object Gate = new object();
        readonly PlatformState state;
        readonly string stateFile;

        public Platform(string dataFile, string storage)
        {
            Data = JsonConvert.DeserializeObject<FenneraData>(File.ReadAllText(dataFile, Encoding.UTF8));
            Storage = storage;
            Directory.CreateDirectory(storage);
            stateFile = Path.Combine(storage, "state.json");
            state = File.Exists(stateFile) ? JsonConvert.DeserializeObject<PlatformState>(File.ReadAllText(stateFile)) : new PlatformState();
        }

        public DateTime Now => FenneraServerHost.Now();

        void Save() => File.WriteAllText(stateFile, JsonConvert.SerializeObject(state, Formatting.Indented));

        public static string ClientAppSecret(DateTime day) =>
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes("ClientApp" + day.ToString("yyyyMMdd") + "ClientApp")));

        public (Account, string) FindAccount(string username)
        {
            username = (username ?? "").Trim();
            var op = Data.Operators.FirstOrDefault(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase));
            if (op != null) return (op, "op");
            var paz = Data.Patients.FirstOrDefault(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase));
            return paz != null ? (paz, "paz") : (null, null);
        }

        public Caller Authenticate(HttpRequest request)
        {
            string header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return null;
            string decoded;
            try { decoded = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())); } catch (FormatException) { return null; }
            int colon = decoded.IndexOf(':');
            if (colon < 0) return null;
            string user = decoded.Substring(0, colon), secret = decoded.Substring(colon + 1);
            if (user == "ClientApp")
            {
                var today = DateTime.Now.Date;
                bool ok = new[] { today, today.AddDays(-1), today.AddDays(1) }.Any(d => string.Equals(ClientAppSecret(d), secret, StringComparison.OrdinalIgnoreCase));
                return ok ? new Caller { IsClientApp = true } : null;
            }
            var (account, role) = FindAccount(user);
            if (account == null || string.IsNullOrEmpty(secret)) return null;
            if (secret == account.Password) return new Caller { Account = account, Role = role };
            lock (Gate)
                return state.Tokens.Any(t => t.User == account.Username && t.Token == secret) ? new Caller { Account = account, Role = role, Token = secret } : null;
        }

        public string CurrentToken(Account account, string device)
        {
            lock (Gate) return state.Tokens.LastOrDefault(t => t.User == account.Username && t.Device == (device ?? ""))?.Token ?? "";
        }

        public string IssueToken(Account account, string device)
        {
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            lock (Gate)
            {
                state.Tokens.RemoveAll(t => t.User == account.Username && t.Device == (device ?? ""));
                state.Tokens.Add(new TokenRecord { User = account.Username, Device = device ?? "", Token = token, Issued = Now });
                Save();
            }
            return token;
        }

        public int RevokeTokens(Account account, string token, string device)
        {
            lock (Gate)
            {
                int n = state.Tokens.RemoveAll(t => t.User == account.Username && (token != null ? t.Token == token : t.Device == (device ?? "")));
                Save();
                return n;
            }
        }

        public string OpenSession(Account account, string role)
        {
            string id = Guid.NewGuid().ToString("N").ToUpperInvariant();
            lock (Gate)
            {
                state.Sessions.RemoveAll(s => s.Expires < Now);
                state.Sessions.Add(new SessionRecord { Id = id, User = account.Username, Role = role, Expires = Now.AddMinutes(Data.PortalSessionMinutes) });
                Save();
            }
            return id;
        }

        public SessionRecord CheckSession(string username, string role, string id)
        {
            lock (Gate)
            {
                var s = state.Sessions.FirstOrDefault(x => x.Id == id && string.Equals(x.User, (username ?? "").Trim(), StringComparison.OrdinalIgnoreCase) && (role == null || x.Role == role));
                if (s == null || s.Expires < Now) return null;
                s.Expires = Now.AddMinutes(Data.PortalSessionMinutes);
                Save();
                return s;
            }
        }

        public int NextTicket(Queue queue)
        {
            lock (Gate)
            {
                string day = Now.ToString("yyyy-MM-dd");
                if (!state.Tickets.TryGetValue(queue.ID, out var c) || c.Day != day) state.Tickets[queue.ID] = c = new Counter { Day = day };
                c.Last++;
                Save();
                return c.Last;
            }
        }

        static readonly string[] Days = { "Dom", "Lun", "Mar", "Mer", "Gio", "Ven", "Sab" };

        public static (TimeSpan?, TimeSpan?) Hours(Queue q, string day)
        {
            if (q.Hours == null || !q.Hours.TryGetValue(day, out var h) || string.IsNullOrWhiteSpace(h)) return (null, null);
            var parts = h.Split('-');
            return (TimeSpan.Parse(parts[0].Trim()), TimeSpan.Parse(parts[1].Trim()));
        }

        public string TodayHours(Queue q)
        {
            var (from, to) = Hours(q, Days[(int)Now.DayOfWeek]);
            return from == null ? null : from.Value.ToString(@"hh\:mm") + "-" + to.Value.ToString(@"hh\:mm");
        }

        public bool IsOpen(Queue q)
        {
            if (!q.Enabled) return false;
            var (from, to) = Hours(q, Days[(int)Now.DayOfWeek]);
            var t = Now.TimeOfDay;
            return from != null && t >= from.Value && t < to.Value.Add(TimeSpan.FromMinutes(1));
        }

        public JObject QueueJson(Queue q)
        {
            var o = new JObject { ["ID"] = q.ID, ["Codice"] = q.Codice, ["Descrizione"] = q.Descrizione, ["CodaAttiva"] = IsOpen(q) };
            foreach (var d in new[] { "Lun", "Mar", "Mer", "Gio", "Ven", "Sab", "Dom" })
            {
                var (from, to) = Hours(q, d);
                o["OraI_" + d] = from == null ? JValue.CreateNull() : new JValue(from.Value.ToString(@"hh\:mm\:ss"));
                o["OraF_" + d] = to == null ? JValue.CreateNull() : new JValue(to.Value.ToString(@"hh\:mm\:ss"));
            }
            return o;
        }

        public string SafeName(string name)
        {
            name = Path.GetFileName((name ?? "").Replace('\\', '/'));
            foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return string.IsNullOrWhiteSpace(name) || name == "." || name == ".." ? "file" : name;
        }
    }
}
