/*
 * Wraps any object together with its class name so it can travel as JSON. Serialize writes both
 * properties, and DeserializeFrom reads an HTTP body, restores the name, then tries to rebuild the
 * payload as the named type in this namespace.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace NormeDor.Models
{
    public class TApplicationJSON
    {
        public string ClazzName { get; set; } = string.Empty;
        /// <summary>
        /// Holds the wrapped payload; after DeserializeFrom it is either an instance of the named
        /// type or the parsed JSON value left untyped.
        /// </summary>
        public object Clazz { get; set; }

        public TApplicationJSON()
        {
            ClazzName = string.Empty;
            Clazz = null;
        }

        public TApplicationJSON(string aClazzName, object aClazz)
        {
            ClazzName = aClazzName;
            Clazz = aClazz;
        }

        /// <summary>
        /// The finalizer disposes the payload when it implements IDisposable, so the wrapper acts
        /// as that object's owner.
        /// </summary>
        ~TApplicationJSON()
        {
            if (Clazz is IDisposable)
            {
                ((IDisposable)Clazz).Dispose();
            }
            Clazz = null;
            ClazzName = string.Empty;
        }

        public string Serialize()
        {
            // Dates are written day first, with milliseconds after the seconds.
            return JsonConvert.SerializeObject(
                this,
                new JsonSerializerSettings { DateFormatString = "dd/MM/yyyy HH:mm:ss.fff" }
                );
        }
        public async Task DeserializeFrom(HttpContent httpContent)
        {
            TApplicationJSON myApplicationJSON;

            try
            {
                myApplicationJSON = JsonConvert.DeserializeObject<TApplicationJSON>(await httpContent.ReadAsStringAsync());
            }
            catch (JsonSerializationException)
            {
                try
                {
                    // On a serialization error the body is read again, given one extra closing
                    // brace and parsed a second time; any failure there becomes a generic
                    // exception with a fixed message.
                    string myData = await httpContent.ReadAsStringAsync();

                    myData += "}";

                    myApplicationJSON = JsonConvert.DeserializeObject<TApplicationJSON>(myData);
                }
                catch (Exception)
                {
                    throw new Exception("Errore di comunicazione col server." + Environment.NewLine + "Riprovare.");
                }

            }

            ClazzName = myApplicationJSON.ClazzName;

            try
            {
                // The type name joins this class's namespace with ClazzName, so "Foo" gives
                // "NormeDor.Models.Foo"; a payload that is not a JObject makes the cast null and
                // ToString throw.
                Clazz = JsonConvert.DeserializeObject((myApplicationJSON.Clazz as JObject).ToString(), System.Type.GetType(GetType().Namespace + "." + ClazzName));
            }
            catch
            {
                // Any failure in the lookup or conversion keeps the payload in its parsed, untyped
                // form.
                Clazz = myApplicationJSON.Clazz;
            }
        }
    }
}
