using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NormeDor.Models;
using Xamarin.Forms;

namespace FOG.Droid
{
    // The customer's presets (Assets/presets.json): colours, strings, placemarks, home links, options.
    public static class PresetsFile
    {
        public static PreSetsApp Read(Stream stream)
        {
            var json = JObject.Parse(new StreamReader(stream).ReadToEnd());
            var colors = ((JObject)json["colors"]).Properties().ToDictionary(p => p.Name, p => Color.FromHex((string)p.Value));
            var strings = ((JObject)json["strings"]).Properties().ToDictionary(p => p.Name, p => (string)p.Value);
            var placemarks = json["placemarks"]?.Select(p => new Placemark
            {
                CountryName = (string)p["CountryName"], AdminArea = (string)p["AdminArea"], Thoroughfare = (string)p["Thoroughfare"],
                Locality = (string)p["Locality"], Name = (string)p["Name"], Location = (string)p["Location"], Title = (string)p["Title"],
                IconName = (string)p["IconName"], IconColor = p["IconColor"] == null ? Color.Default : Color.FromHex((string)p["IconColor"])
            }).ToArray();
            var links = json["links"]?.Select(l => new LinkHomePage
            {
                Text = (string)l["Text"], Command = (string)l["Command"], CommandParameter = (string)l["CommandParameter"],
                BackgroundColor = Color.FromHex((string)l["BackgroundColor"]), TextColor = Color.FromHex((string)l["TextColor"])
            }).ToArray();
            var options = new Dictionary<Options.Keyword, object>();
            foreach (var p in ((JObject)json["options"] ?? new JObject()).Properties())
            {
                var key = (Options.Keyword)System.Enum.Parse(typeof(Options.Keyword), p.Name);
                options[key] = key == Options.Keyword.AGORA_CONFIG ? new AgoraConfig((string)p.Value["AgoraAPI"], (string)p.Value["Token"])
                    : p.Value.Type == JTokenType.Boolean ? (object)(bool)p.Value : (string)p.Value;
            }
            return new PreSetsApp(colors, strings, placemarks, links, options);
        }
    }
}
