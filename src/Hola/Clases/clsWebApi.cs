using System;
using System.Threading.Tasks;
using System.Net.Http;

using System.Net;
using System.IO;
using Newtonsoft.Json;

namespace Hola.Clases
{
    static class clsWebApi
    {
        // Base address of the web API; the setting HOLA_WEBAPI points it at another server.
        static readonly string strUrlWebApi = Environment.GetEnvironmentVariable("HOLA_WEBAPI") ?? "http://webapi.example:9292//api//HolaWebApi";

        public static async Task<TModel> Get<TModel>(string strParamsUrl) where TModel : class
        {
            TModel model = null;
            try
            {
                using (var httpClient = new HttpClient())
                {

                    httpClient.BaseAddress = new Uri(strUrlWebApi);

                    // The relative "?" URI resolves against BaseAddress, keeping its path and
                    // taking strParamsUrl as the query, which must already be URL-encoded.
                    var request = new HttpRequestMessage(HttpMethod.Get, "?" + strParamsUrl);
                    var httpResponseMessage = httpClient.SendAsync(request).Result;


                    // A non-success status yields null rather than an exception, so callers must
                    // handle a null model.
                    if (httpResponseMessage.IsSuccessStatusCode)
                    {
                        var result = await httpResponseMessage.Content.ReadAsStringAsync();

                        model = JsonConvert.DeserializeObject<TModel>(result);
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return model;
        }

        public static async Task<clsValidacion> Post(string strParamsUrl, byte[] objFoto)
        {


            clsValidacion respuesta = new clsValidacion();
            try
            {

                // strParamsUrl is appended unencoded, so it must already be a valid query string.
                string url = strUrlWebApi + "?" + strParamsUrl;
                string userAgent = "PruebaMulti";
                // Create a request using a URL that can receive a post. 
                WebRequest request = WebRequest.Create(url);

                // Set the Method property of the request to POST.
                request.Credentials = CredentialCache.DefaultCredentials;
                ((HttpWebRequest)request).UserAgent = userAgent;

                request.Method = "POST";

                // Set the ContentType property of the WebRequest.
                request.ContentLength = objFoto.Length;
                request.ContentType = "text/plain;charset=utf-8";

                // Get the request stream.
                Stream dataStream = request.GetRequestStream();

                // Write the data to the request stream.
                dataStream.Write(objFoto, 0, objFoto.Length);

                // Close the Stream object.
                dataStream.Close();

                // Get the response.
                WebResponse response = request.GetResponse();

                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    string datos = reader.ReadToEnd();
                    respuesta = JsonConvert.DeserializeObject<clsValidacion>(datos);
                }
            }
            catch (Exception ex)
            {
                // Every failure ends up in strError instead of being thrown, including a null
                // objFoto and the WebException GetResponse raises for error statuses.
                respuesta.strError = ex.Message + " " + ex.InnerException?.Message;
                return respuesta;

            }

            return respuesta;

        }
    }
}
