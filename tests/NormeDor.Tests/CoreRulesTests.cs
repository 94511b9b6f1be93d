using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using NormeDor.Models;
using NormeDor.Services;
using SkiaSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NormeDor.Tests
{
    // Rules the jobs rest on that run without a page: parsing, the ticket store, encryption.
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

            var ticket = new TTicket(7, new MemoryStream(new byte[] { 1, 2, 3 }));
            var json = new TApplicationJSON(TTicket.TipoDato, ticket);
            Record.Exception(() => json.Serialize());
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.NotNull(ticket.Payload);
            GC.KeepAlive(json);
        }

        static MemoryStream Png()
        {
            using (var bitmap = new SKBitmap(2, 2))
                return new MemoryStream(SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray());
        }

        [Fact]
        public async Task StoreTicketKeepsTheSavedTicketsWhenAnotherCannotBeWritten()
        {
            var store = new StoreTicket();
            var first = new TTicket(1, Png());
            Assert.True(await store.AddItemAsync(first));
            first.Dispose(); // as the TRender that brought it does once collected
            Assert.False(await store.AddItemAsync(new TTicket(2, Png())));

            var saved = new TTicket(1, null);
            await new StoreTicket().GetItemAsync(saved);
            Assert.NotNull(saved.Payload);
        }

        [Fact]
        public async Task CryptoRijndaelEncryptsAndDecryptsTheCallersStream()
        {
            var text = Encoding.UTF8.GetBytes("Referto di Mario Rossi");
            var stream = new MemoryStream();
            stream.Write(text, 0, text.Length);
            using (var crypto = new CryptoRijndael())
            {
                await crypto.EncryptStreamAsync(stream);
                Assert.NotEqual(text, stream.ToArray());
                await crypto.DecryptStreamAsync(stream);
            }
            Assert.Equal(text, stream.ToArray());
        }
    }
}
