using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NormeDor.Models;
using NormeDor.Services;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace NormeDor.Services
{
    /// <summary>
    /// Gestisce la serializzazione ad uso interno alla gestione degli Store
    /// </summary>
    static class Serializer
    {
        /// <summary>
        /// Effettua la serializzazione di un oggetto
        /// <para>È obbligatorio configurare il controllo sul tipo di item <br></br>cercando di rilevare eventuali ambiguità che potrebbero compromettere la serializzazione. <i>DateFormatString = "dd/MM/yyyy HH:mm:ss.fff"</i> </para>
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        internal static string SerializeContent(this object item)
        {

            string content = string.Empty;
            if (item is TPresenter)
            {
                content = JsonConvert.SerializeObject(item,
                      new JsonSerializerSettings
                      {
                          DateFormatString = "dd/MM/yyyy HH:mm:ss.fff"
                      }
                      );
            }

            return content;
        }

        /// <summary>
        /// Esegue la de-serializzazione di una HttpResponseMessage in un oggetto TRender
        /// </summary>
        /// <param name="item">TRender in cui copiare il contenuto</param>
        /// <param name="response">contenuto della risposta http da deserializzare</param>
        /// <returns></returns>
        internal static async Task<TRender> DeserializeResponse(this TRender item, HttpResponseMessage response)
        {
            //risultato della richiesta al server in formato json
            try
            {
                var jsonResponse = await response.Content.ReadAsStringAsync();
                item = JsonConvert.DeserializeObject<TRender>(jsonResponse);
            }
            catch (JsonSerializationException)
            {
                //ho avuto problemi durante la de-serializzazione probabilmente per colpa di un'immagine codificata base 64                
                //correggo la stringa togliendo l'ultima parentesi graffa chiusa e la reinserisco in fondo
                try
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    jsonResponse += "}";
                    item = JsonConvert.DeserializeObject<TRender>(jsonResponse);
                }
                catch (Exception)
                {
                    //errore di comunicazione
                    throw new Exception("Errore di comunicazione col server." + Environment.NewLine + "Riprovare");
                }
            }


            //switch in base al tipo di dato restituito dal server
            switch (item.TipoDato)
            {
                case TCodaFilaVia.TipoDato:
                    //codci
                    item.DatiRender = ((JObject)item.DatiRender).ToObject<TCodaFilaVia>();
                    break;
                case TCodeFilaVia.TipoDato:
                    //codci
                    item.DatiRender = ((JObject)item.DatiRender).ToObject<TCodeFilaVia>();
                    break;
                case TImmaginiCoda.TipoDato:
                    item.DatiRender = JsonConvert.DeserializeObject<TImmaginiCoda>(((JObject)item.DatiRender).ToString(), new StreamConverter());
                    break;
                case TImmaginiCode.TipoDato:
                    //immagini immobili e pubblicita
                    item.DatiRender = JsonConvert.DeserializeObject<TImmaginiCode>(((JObject)item.DatiRender).ToString(), new StreamConverter());
                    break;
                case TTicket.TipoDato:
                    //seleziona immobili                        
                    item.DatiRender = JsonConvert.DeserializeObject<TTicket>(((JObject)item.DatiRender).ToString(), new StreamConverter());
                    break;
                case TCheckUpdate.TipoDato:

                    item.DatiRender = ((JObject)item.DatiRender).ToObject<TCheckUpdate>();
                    break;
                case TRenderError.TipoDato:
                    
                    item.DatiRender = ((JObject)item.DatiRender).ToObject<TRenderError>();
                    break;
            }

            return item;
        }




    }
    /// <summary>
    /// Estende il convertitore di json a base64 per consentire la lettura dei dati di tipo Stream
    /// </summary>
    class StreamConverter : JsonConverter
    {

        public override bool CanConvert(Type objectType)
        {
            return typeof(Stream).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                return new MemoryStream(Convert.FromBase64String(reader.Value.ToString()));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Stream stream = (Stream)value;

            using (BinaryReader br = new BinaryReader(stream))
            {
                byte[] bytearray = br.ReadBytes((Int32)stream.Length);
                writer.WriteValue(Convert.ToBase64String(bytearray));
            }
        }
    }
}
