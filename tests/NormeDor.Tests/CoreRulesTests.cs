using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using NormeDor.Models;
using NormeDor.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NormeDor.Tests
{
    // Rules the jobs rest on that run without a page: parsing, stores, password hash, dictation interpreter.
    public class CoreRulesTests : IDisposable
    {
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "normedor-core-" + Guid.NewGuid().ToString("N"));

        public CoreRulesTests() => StandIn.Phone.DataDirectory = dataDir;

        public void Dispose() { try { Directory.Delete(dataDir, true); } catch { } }

        static HttpResponseMessage Json(string json) => new HttpResponseMessage { Content = new StringContent(json, Encoding.UTF8, "application/json") };

        [Fact]
        public async Task TRenderTicketCarriesItsImageAndAMissingBraceIsRepaired()
        {
            var png = new byte[] { 137, 80, 78, 71, 1, 2, 3 };
            var render = await Serializer.DeserializeResponse(null, Json("{\"TipoDato\":\"TTicket\",\"DatiRender\":{\"ID\":7,\"Payload\":\"" + Convert.ToBase64String(png) + "\"}}"));
            var ticket = Assert.IsType<TTicket>(render.DatiRender);
            Assert.Equal(7, ticket.ID);
            Assert.Equal(png, ticket.Payload.StreamToBytes());

            var error = await Serializer.DeserializeResponse(null, Json("{\"TipoDato\":\"TRenderError\",\"DatiRender\":{\"Msg\":\"Coda chiusa\"}"));
            Assert.Equal("Coda chiusa", Assert.IsType<TRenderError>(error.DatiRender).Msg);

            await Assert.ThrowsAnyAsync<Exception>(() => Serializer.DeserializeResponse(null, Json("<html>")));
        }

        [Fact]
        public async Task TApplicationJsonTurnsClazzIntoItsModel()
        {
            var app = new TApplicationJSON();
            await app.DeserializeFrom(new StringContent("{\"ClazzName\":\"TResultAndMsg\",\"Clazz\":{\"Result\":false,\"Msg\":\"scaduto\"}}"));
            var result = Assert.IsType<TResultAndMsg>(app.Clazz);
            Assert.False(result.Result);

            var unknown = new TApplicationJSON();
            await unknown.DeserializeFrom(new StringContent("{\"ClazzName\":\"Nothing\",\"Clazz\":{\"A\":1}"));
            Assert.IsType<Newtonsoft.Json.Linq.JObject>(unknown.Clazz);
        }

        [Fact]
        public async Task TicketStoreKeepsTicketsAcrossInstancesUntilRemoved()
        {
            using (var bitmap = new SkiaSharp.SKBitmap(4, 3))
            using (var png = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100))
                await new StoreTicket().AddItemAsync(new TTicket(3, new MemoryStream(png.ToArray())));

            var found = new TTicket(3, null);
            await new StoreTicket().GetItemAsync(found);
            Assert.Equal(4, SkiaSharp.SKBitmap.Decode(found.Payload).Width);

            var other = new TTicket(4, null);
            await new StoreTicket().GetItemAsync(other);
            Assert.Null(other.Payload);

            var store = new StoreTicket();
            Assert.True(await store.RemoveItemAsync(new TTicket(3, null)));
            var gone = new TTicket(3, null);
            await new StoreTicket().GetItemAsync(gone);
            Assert.Null(gone.Payload);
        }

        [Fact]
        public async Task QRCodeStoreRoundTripsThroughSecureStorage()
        {
            await new StoreQRCode().AddItemAsync(new QRCode("QR-DATA-1"));
            var read = new QRCode();
            await new StoreQRCode().GetItemAsync(read);
            Assert.Equal("QR-DATA-1", read.QRData);
            Assert.True(read.IsValid());
        }

        [Fact]
        public async Task SettingsStoreKeepsServerAndVoiceCommands()
        {
            var settings = new Settings("http://127.0.0.1:5080", true, new Dictionary<string, string> { { ".", "punto" }, { ",", "virgola" } });
            await new StoreSettings().AddItemAsync(settings);

            var read = new Settings();
            await new StoreSettings().GetItemAsync(read);
            Assert.Equal("http://127.0.0.1:5080", read.SrvIPAddress);
            Assert.True(read.DettVocInterpreter);
            Assert.Equal("virgola", read.VoiceCommands[","]);
        }

        [Fact]
        public async Task SaxUserStoreKeepsOperatorAndPatientApart()
        {
            await new StoreSaxUser().AddItemAsync(new SaxUserOP("mario.rossi", "pw") { Alias = "Mario", Token = "tok" });

            var op = new SaxUserOP();
            await new StoreSaxUser().GetItemAsync(op);
            Assert.Equal("mario.rossi", op.Username);
            Assert.Equal("Mario", op.Alias);
            Assert.Equal("tok", op.Token);

            var paz = new SaxUserPaz();
            await new StoreSaxUser().GetItemAsync(paz);
            Assert.True(paz.IsEmpty());

            await new StoreSaxUser().RemoveItemAsync(new SaxUserOP());
            var removed = new SaxUserOP();
            await new StoreSaxUser().GetItemAsync(removed);
            Assert.True(removed.IsEmpty());
        }

        [Fact]
        public void PasswordIsHashedOnceAndChecked()
        {
            var user = new SaxUserOP("mario.rossi", "segreta");
            user.HashPassword();
            var hash = user.Password;
            Assert.NotEqual("segreta", hash);
            user.HashPassword();
            Assert.Equal(hash, user.Password);
            Assert.True(user.CheckPassword("segreta"));
            Assert.False(user.CheckPassword("sbagliata"));
        }

        [Fact]
        public void DictationInterpreterTurnsWordingsIntoSymbols()
        {
            var commands = new Dictionary<string, string> { { ".", "punto" }, { "\n", "a capo" } };
            Assert.Equal("Ciao.\nSeconda riga", "Ciao punto a capo Seconda riga".DettVocInterpreterProcessing(commands).Replace("\n ", "\n"));
            Assert.Equal(string.Empty, "testo".DettVocInterpreterProcessing(new Dictionary<string, string>()));
        }
    }
}
