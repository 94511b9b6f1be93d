// Stand-in for the Fennera platform web API: judges a COVID-19 pre-triage form into QR data or a refusal reason.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FenneraServer
{
    public static class PreTriage
    {
        const string Incomplete = "Rispondere a tutte le domande prima di terminare";

        static JObject Outcome(string qr, string refuse) => new JObject { ["QRData"] = qr ?? "", ["RefuseReason"] = refuse ?? "" };

        static (string kind, string subject, string error) Identify(Platform p, JObject body)
        {
            string clazz = (string)body["ClazzName"];
            if (clazz == "FormDataSaxUser" || (clazz == null && body["SaxUser"] != null))
            {
                var u = body["SaxUser"] as JObject;
                var (account, role) = p.FindAccount((string)u?["Username"]);
                if (account == null || role != "paz") return ("SaxUser", null, "Paziente non riconosciuto. Effettuare nuovamente il login.");
                if (p.CheckSession(account.Username, "paz", (string)u["PortalSessionID"] ?? "") == null) return ("SaxUser", null, "Sessione scaduta. Effettuare nuovamente il login.");
                return ("SaxUser", account.Username, null);
            }
            if (clazz == "FormDataCodPrenot" || (clazz == null && body["CodPrenot"] != null))
            {
                string id = body["CodPrenot"]?.Type == JTokenType.Integer ? ((long)body["CodPrenot"]).ToString() : null;
                var b = p.Data.Bookings.FirstOrDefault(x => x.IDRichEsami == id);
                return b == null ? ("CodPrenot", null, "Codice di prenotazione non valido.") : ("CodPrenot", b.IDRichEsami, null);
            }
            if (clazz == "FormDataPatient" || (clazz == null && body["Patient"] != null))
            {
                var pt = body["Patient"] as JObject;
                string cf = ((string)pt?["FiscalCode"] ?? "").Trim().ToUpperInvariant();
                if (!FiscalCode.IsWellFormed(cf)) return ("Patient", null, "Codice fiscale non valido.");
                try
                {
                    string sex = (string)pt["Sex"] ?? "";
                    DateTime birth = pt["Birthdate"].Type == JTokenType.Date ? (DateTime)pt["Birthdate"] : DateTime.Parse((string)pt["Birthdate"]);
                    string computed = FiscalCode.Compute((string)pt["Name"], (string)pt["Surname"], birth, sex.Length > 0 ? sex[0] : ' ', (string)pt["Birthplace"]?["CATNAS"]);
                    if (computed != cf) return ("Patient", null, "Il codice fiscale non corrisponde ai dati anagrafici inseriti.");
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidCastException || e is NullReferenceException)
                {
                    return ("Patient", null, "Dati anagrafici incompleti.");
                }
                return ("Patient", cf, null);
            }
            return (null, null, "Modulo non riconosciuto.");
        }

        static JArray Checked(JToken question) => new JArray(((question?["Answers"] as JArray) ?? new JArray()).Where(a => (bool?)a["State"] == true));

        public static JObject Judge(Platform p, JObject body)
        {
            var (kind, subject, error) = Identify(p, body);
            string refuse = error;
            var sent = body["Questions"] as JArray ?? new JArray();
            var answers = new JArray();
            if (refuse == null)
            {
                var questions = p.Data.PreTriage.Questions;
                if (sent.Count != questions.Count) refuse = "Il questionario inviato non corrisponde a quello in vigore. Ricaricare la pagina.";
                for (int i = 0; refuse == null && i < questions.Count; i++)
                {
                    var q = questions[i];
                    var s = sent.FirstOrDefault(x => (string)x["Title"] == q.Title) ?? sent[i];
                    var chosen = Checked(s);
                    if (chosen.Count == 0 || (q.MutualAnswers && chosen.Count > 1)) { refuse = Incomplete; break; }
                    foreach (var a in chosen)
                    {
                        var known = q.Answers.FirstOrDefault(x => x.Description == (string)a["Description"]);
                        if (known == null) { refuse = "Il questionario inviato non corrisponde a quello in vigore. Ricaricare la pagina."; break; }
                        var details = known.HasDetailQuestion ? Checked(s["DetailQuestion"]) : new JArray();
                        if (known.HasDetailQuestion && (details.Count == 0 || (q.DetailQuestion.MutualAnswers && details.Count > 1))) { refuse = Incomplete; break; }
                        answers.Add(new JObject { ["Question"] = q.Title, ["Answer"] = known.Description, ["Details"] = new JArray(details.Select(d => (string)d["Description"])) });
                        if (known.Refuse && refuse == null) refuse = p.Data.PreTriage.RefuseReason;
                    }
                }
            }
            var now = p.Now;
            string id = Guid.NewGuid().ToString("N").ToUpperInvariant();
            string qr = refuse == null ? "FENNERA;PRETRIAGE;ID=" + id + ";" + kind.ToUpperInvariant() + "=" + subject + ";DATA=" + now.ToString("yyyyMMddHHmmss") : "";
            string dir = Path.Combine(p.Storage, "pretriage");
            Directory.CreateDirectory(dir);
            var record = new JObject { ["ID"] = id, ["Received"] = now.ToString("yyyy-MM-dd HH:mm:ss"), ["Kind"] = kind, ["Subject"] = subject, ["Answers"] = answers, ["QRData"] = qr, ["RefuseReason"] = refuse ?? "" };
            File.WriteAllText(Path.Combine(dir, now.ToString("yyyyMMdd-HHmmss") + "-" + id + ".json"), record.ToString(Formatting.Indented));
            return Outcome(qr, refuse);
        }
    }
}
