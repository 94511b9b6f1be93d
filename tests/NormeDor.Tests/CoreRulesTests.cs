using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using NormeDor.Models;
using NormeDor.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NormeDor.Tests
{
    // Rules the jobs rest on that run without a page: parsing.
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
    }
}
