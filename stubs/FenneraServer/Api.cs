// Stand-in for the Fennera platform web API: the 17 endpoints the app calls (licence check, service catalogue, login, portal sessions, dictated text and uploads, chat, Fila Via queues and tickets, pre-triage, booking codes, birthplaces and codice fiscale).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FenneraServer
{
    public static class Api
    {
        const string SessionExpired = "Sessione scaduta. Riprovare.";

        static IResult Json(object o, int status = 200) => Results.Content(JsonConvert.SerializeObject(o), "application/json; charset=utf-8", Encoding.UTF8, status);
        static IResult AppJson(string clazzName, object clazz) => Json(new JObject { ["ClazzName"] = clazzName, ["Clazz"] = clazz == null ? null : JToken.FromObject(clazz) });
        static IResult Result(bool ok, string msg) => AppJson("TResultAndMsg", new { Result = ok, Msg = msg });
        static IResult Render(string tipo, object dati) => Json(new JObject { ["TimeoutPolling"] = 0, ["TipoDato"] = tipo, ["DatiRender"] = JToken.FromObject(dati) });
        static IResult UserInfo(string alias, string session, string token) => AppJson("TUserInfo", new { Alias = alias, PortalSessionID = session, Token = token });
        static IResult Text(string s) => Results.Text(s, "text/plain; charset=utf-8", Encoding.UTF8);
        static IResult Status(int code, string reason = null) => new StatusResult(code, reason);

        sealed class StatusResult : IResult
        {
            readonly int code; readonly string reason;
            public StatusResult(int code, string reason) { this.code = code; this.reason = reason; }
            public Task ExecuteAsync(HttpContext ctx)
            {
                ctx.Response.StatusCode = code;
                if (code == 401) ctx.Response.Headers.WWWAuthenticate = "Basic realm=\"Fennera\"";
                if (reason != null) ctx.Features.Get<Microsoft.AspNetCore.Http.Features.IHttpResponseFeature>().ReasonPhrase = reason;
                return Task.CompletedTask;
            }
        }

        static string Q(HttpRequest r, string key) => r.Query.TryGetValue(key, out var v) ? v.ToString() : null;

        public static void Map(WebApplication app, Platform p)
        {
            // any valid caller (ClientApp daily hash or a user); user endpoints need a user
            Func<HttpContext, Func<Caller, Task<IResult>>, Task<IResult>> anyCaller = async (ctx, f) =>
            {
                var c = p.Authenticate(ctx.Request);
                return c == null ? Status(401) : await f(c);
            };
            Func<HttpContext, Func<Caller, Task<IResult>>, Task<IResult>> user = async (ctx, f) =>
            {
                var c = p.Authenticate(ctx.Request);
                return c == null || c.Account == null ? Status(401) : await f(c);
            };

            app.MapGet("/normedor/checkexpiry/", H(ctx => anyCaller(ctx, c => Task.FromResult(Result(false, "Periodo di utilizzo dell'App terminato.")))));

            app.MapGet("/normedor/checksaxosservices/", H(ctx => anyCaller(ctx, c => Task.FromResult(Json(p.Data.Services)))));

            app.MapGet("/normedor/login/", H(ctx => user(ctx, c =>
            {
                string device = Q(ctx.Request, "deviceguid");
                return Task.FromResult(UserInfo(c.Account.Alias, p.OpenSession(c.Account, c.Role), c.Token ?? p.CurrentToken(c.Account, device)));
            })));

            app.MapPost("/normedor/login/", H(ctx => user(ctx, c =>
            {
                string device = Q(ctx.Request, "deviceguid");
                return Task.FromResult(UserInfo(c.Account.Alias, p.OpenSession(c.Account, c.Role), p.IssueToken(c.Account, device)));
            })));

            app.MapDelete("/normedor/login/", H(ctx => user(ctx, c =>
            {
                int n = p.RevokeTokens(c.Account, c.Token, Q(ctx.Request, "deviceguid"));
                return Task.FromResult(Text(n > 0 ? "Token revocato" : "Nessun token da revocare"));
            })));

            app.MapGet("/normedor/checkportalsession/", H(ctx => anyCaller(ctx, c =>
            {
                string role = Q(ctx.Request, "role")?.ToLowerInvariant();
                var s = p.CheckSession(Q(ctx.Request, "username"), role == "op" || role == "paz" ? role : null, Q(ctx.Request, "portalsessionid") ?? "");
                if (s == null) return Task.FromResult(Result(false, SessionExpired));
                var (account, _) = p.FindAccount(s.User);
                return Task.FromResult(UserInfo(account.Alias, s.Id, ""));
            })));

            app.MapPost("/normedor/vocaltext/", H(ctx => user(ctx, async c =>
            {
                JObject body;
                try { body = JObject.Parse(await new StreamReader(ctx.Request.Body, Encoding.UTF8).ReadToEndAsync()); }
                catch (JsonException) { return Text("Richiesta non valida."); }
                if ((string)body["TipoDato"] != "TVocText" || !(body["DatiPresenter"] is JObject voc)) return Text("Richiesta non valida: atteso un TVocText.");
                string who, text;
                try { who = Encoding.UTF8.GetString(Convert.FromBase64String((string)voc["User"] ?? "")); text = Encoding.UTF8.GetString(Convert.FromBase64String((string)voc["Text"] ?? "")); }
                catch (FormatException) { return Text("Richiesta non valida: testo non codificato in base64."); }
                if (c.Role != "op") return Text("Funzionalità riservata agli operatori.");
                if (!string.Equals(who.Trim(), c.Account.Username, StringComparison.OrdinalIgnoreCase)) return Text("L'utente del testo non corrisponde all'utente autenticato.");
                if (string.IsNullOrWhiteSpace(text)) return Text("Nessun testo ricevuto.");
                string dir = Path.Combine(p.Storage, "vocaltext", p.SafeName(c.Account.Username));
                Directory.CreateDirectory(dir);
                lock (p.Gate) File.WriteAllText(Path.Combine(dir, p.Now.ToString("yyyyMMdd-HHmmss-fff") + ".txt"), text, new UTF8Encoding(false));
                return Text(who);
            })));

            var uploads = new Dictionary<string, (string User, string Path, int Part)>();
            app.MapPost("/normedor/upload-file/", H(ctx => user(ctx, async c =>
            {
                var r = ctx.Request;
                string option = Q(r, "option") ?? "", session = Q(r, "sessionid") ?? "";
                if (!p.Data.UploadOptions.TryGetValue(option, out var role)) return Result(false, "Tipo di invio non valido: " + option);
                if (role != c.Role) return Result(false, "Invio non consentito per questo utente.");
                if (session.Length == 0 || session.Any(ch => !(char.IsLetterOrDigit(ch) || ch == '-' || ch == '_'))) return Result(false, "Sessione di invio non valida.");
                if (!int.TryParse(Q(r, "part"), out int part) || part < 0) return Result(false, "Parte del file non valida.");
                bool isFinal = string.Equals(Q(r, "isfinal"), "true", StringComparison.OrdinalIgnoreCase);
                if (!r.HasFormContentType) return Result(false, "Nessun file ricevuto.");
                var form = await r.ReadFormAsync();
                var file = form.Files.FirstOrDefault();
                if (file == null || file.Length == 0) return Result(false, "Nessun file ricevuto.");
                using var ms = new MemoryStream();
                await file.CopyToAsync(ms);
                lock (p.Gate)
                {
                    string partial;
                    if (part == 0)
                    {
                        string dir = Path.Combine(p.Storage, "uploads", option, p.SafeName(c.Account.Username));
                        Directory.CreateDirectory(dir);
                        partial = Path.Combine(dir, p.SafeName(file.FileName) + "." + session + ".part");
                        File.WriteAllBytes(partial, ms.ToArray());
                    }
                    else
                    {
                        if (!uploads.TryGetValue(session, out var u) || u.User != c.Account.Username) return Result(false, "Sessione di invio sconosciuta.");
                        if (part != u.Part + 1) return Result(false, "Parte del file non attesa: " + part + " (attesa " + (u.Part + 1) + ").");
                        partial = u.Path;
                        using (var f = new FileStream(partial, FileMode.Append)) f.Write(ms.ToArray());
                    }
                    uploads[session] = (c.Account.Username, partial, part);
                    if (!isFinal) return Result(true, "Parte " + part + " ricevuta.");
                    uploads.Remove(session);
                    string final = partial.Substring(0, partial.Length - ("." + session + ".part").Length);
                    File.Move(partial, final, true);
                    return Result(true, "File ricevuto: " + Path.GetFileName(final) + " (" + new FileInfo(final).Length + " byte).");
                }
            })));

            app.MapGet("/api/v1.0/chat/firstvalidchat/", H(ctx => user(ctx, c =>
            {
                var chat = c.Account.Chats?.FirstOrDefault(x => x.Active);
                if (chat == null) return Task.FromResult(Status(404));
                string uri = ctx.Request.Scheme + "://" + ctx.Request.Host + "/api/v1.0/chat/" + chat.Id;
                return Task.FromResult(Json(new Dictionary<string, string> { ["ref"] = uri, ["id"] = chat.Id, ["title"] = chat.Title ?? "" }));
            })));

            app.MapGet("/clientapp/requestcode/", H(ctx => anyCaller(ctx, c =>
            {
                if (p.Data.Queues.Count == 0) return Task.FromResult(Render("TRenderError", new { Msg = "Nessuna coda disponibile." }));
                return Task.FromResult(Render("TCodeFilaVia", new JObject { ["CodeFilaVia"] = new JArray(p.Data.Queues.Select(p.QueueJson)) }));
            })));

            app.MapGet("/clientapp/requestimgscode/", H(ctx => anyCaller(ctx, c => Task.FromResult(Render("TImmaginiCode", new
            {
                ImmaginiCode = p.Data.Queues.Select(q => new { q.ID, Immagine = Convert.ToBase64String(Pictures.QueueIcon(q.Codice, true)), ImmagineChiuso = Convert.ToBase64String(Pictures.QueueIcon(q.Codice, false)) })
            })))));

            app.MapPost("/clientapp/createticket/", H(ctx => anyCaller(ctx, async c =>
            {
                JObject body;
                try { body = JObject.Parse(await new StreamReader(ctx.Request.Body, Encoding.UTF8).ReadToEndAsync()); }
                catch (JsonException) { return Render("TRenderError", new { Msg = "Richiesta non valida." }); }
                if ((string)body["TipoDato"] != "TCodaFilaVia" || !(body["DatiPresenter"] is JObject coda)) return Render("TRenderError", new { Msg = "Richiesta non valida: attesa una coda." });
                var q = p.Data.Queues.FirstOrDefault(x => x.ID == (int?)coda["ID"]);
                if (q == null) return Render("TRenderError", new { Msg = "Coda non trovata." });
                if (!p.IsOpen(q))
                {
                    string hours = q.Enabled ? p.TodayHours(q) : null;
                    return Render("TRenderError", new { Msg = "La coda \"" + q.Descrizione + "\" è chiusa: " + (hours == null ? "oggi non è possibile prenotare il servizio." : "è possibile prenotare dalle " + hours.Replace("-", " alle ") + ".") });
                }
                int n = p.NextTicket(q);
                string number = q.Codice + n.ToString("000");
                var now = p.Now;
                byte[] png = Pictures.Ticket(p.Data.FacilityName, q.Descrizione, number, now, n - 1);
                string dir = Path.Combine(p.Storage, "tickets");
                Directory.CreateDirectory(dir);
                File.WriteAllBytes(Path.Combine(dir, now.ToString("yyyyMMdd") + "-" + number + ".png"), png);
                return Render("TTicket", new { q.ID, Payload = Convert.ToBase64String(png) });
            })));

            app.MapGet("/forms/api/pretriagecovid19/", H(ctx => anyCaller(ctx, c => Task.FromResult(Json(new JObject
            {
                ["ClazzName"] = "FormData",
                ["Questions"] = new JArray(p.Data.PreTriage.Questions.Select(q => QuestionJson(q, true)))
            })))));

            app.MapPost("/forms/api/pretriagecovid19/", H(ctx => anyCaller(ctx, async c =>
            {
                JObject body;
                try { body = JObject.Parse(await new StreamReader(ctx.Request.Body, Encoding.UTF8).ReadToEndAsync()); }
                catch (JsonException) { return Status(400); }
                return Json(PreTriage.Judge(p, body));
            })));

            app.MapGet("/saxservices/api/richesami", H(ctx => anyCaller(ctx, c =>
            {
                if (!int.TryParse(Q(ctx.Request, "codprenot"), NumberStyles.None, CultureInfo.InvariantCulture, out int cod)) return Task.FromResult(Status(400));
                var b = p.Data.Bookings.FirstOrDefault(x => x.CodPrenot == cod);
                if (b == null) return Task.FromResult(Status(404));
                return Task.FromResult(Json(new JObject { ["IDRichEsami"] = b.IDRichEsami, ["DataEsame"] = b.Date ?? "", ["Esami"] = new JArray(b.Exams ?? new List<string>()) }));
            })));

            app.MapGet("/clientapp/places/", H(ctx => anyCaller(ctx, c => Task.FromResult(Json(new JObject { ["Birthplaces"] = new JArray(p.Data.Birthplaces) })))));

            app.MapGet("/clientapp/fiscalcode/", H(ctx => anyCaller(ctx, c =>
            {
                var r = ctx.Request;
                string sex = (Q(r, "sex") ?? "").Trim().ToUpperInvariant(), place = (Q(r, "birthplace") ?? "").Trim().ToUpperInvariant();
                if (!DateTime.TryParseExact(Q(r, "birthdate") ?? "", "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var birth) || birth >= p.Now.Date)
                    return Task.FromResult(Status(400, "Data di nascita non valida"));
                if (sex != "M" && sex != "F") return Task.FromResult(Status(400, "Sesso non valido"));
                if (!p.Data.Birthplaces.Any(b => string.Equals((string)b["CATNAS"], place, StringComparison.OrdinalIgnoreCase))) return Task.FromResult(Status(404, "Luogo di nascita non trovato"));
                try { return Task.FromResult(Json(new JObject { ["FiscalCode"] = FiscalCode.Compute(Q(r, "name"), Q(r, "surname"), birth, sex[0], place) })); }
                catch (ArgumentException) { return Task.FromResult(Status(400, "Nome o cognome non validi")); }
            })));
        }

        static RequestDelegate H(Func<HttpContext, Task<IResult>> handler) => async ctx => await (await handler(ctx)).ExecuteAsync(ctx);

        static JObject QuestionJson(PtQuestion q, bool master)
        {
            var o = new JObject
            {
                ["Title"] = q?.Title ?? "",
                ["MutualAnswers"] = q?.MutualAnswers ?? true,
                ["Answers"] = new JArray((q?.Answers ?? new List<PtAnswer>()).Select(a => new JObject { ["Description"] = a.Description, ["State"] = false, ["HasDetailQuestion"] = a.HasDetailQuestion }))
            };
            if (master) o["DetailQuestion"] = QuestionJson(q.DetailQuestion, false);
            return o;
        }
    }
}
