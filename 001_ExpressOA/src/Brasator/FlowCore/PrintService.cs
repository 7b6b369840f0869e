/*
 * Wraps a remote print service reached over HTTP. Each API method serializes a request model,
 * signs a small set of key=value parameters with HMAC-SHA512, posts the parameters and the model
 * as one multipart form, and deserializes the JSON reply. The methods differ only in the endpoint
 * path, the model type, the result type and, for the test call, an extra signed IsTest flag.
 * ServiceURL, ApiKey, ApiSecret, CurrentCulture and ApiValidSeconds are shared mutable settings
 * read on every call, so they must be set before the first request; a null ServiceURL or ApiSecret
 * throws inside the helpers. The helpers build the signature, the expiry timestamp and the full
 * URL, and a static method lists page-size choices.
 */
using ExpressBase.Common;
using ExpressBase.Common.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using JsonSerializer = System.Text.Json.JsonSerializer;
using System.Threading.Tasks;
using Brasator.PrintService.Models;

namespace Brasator.FlowCore
{
    /// <summary>
    /// Keeps no per-request state in fields. Each call builds its own stream, form and client, so
    /// concurrent calls share only the settings properties.
    /// </summary>
    public class PrintService
    {
        /// <summary>
        /// Supplies the HttpClient for each request. CreateClient is called once per API call and
        /// the client is not kept in a field.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;

        /// <summary>
        /// These fields start at 0 or null. If ApiValidSeconds stays 0, Expires is the current
        /// second; a negative value gives a time that has already passed.
        /// </summary>
        private int _apiValidSeconds;
        private string _currentCulture;
        private string _serviceUrl;
        private string _apiKey;
        private string _apiSecret;

        /// <summary>
        /// Seconds added to the local clock to form the signed Expires value. For example, 300
        /// gives an expiry five minutes after the request is built.
        /// </summary>
        public int ApiValidSeconds { get => _apiValidSeconds; set => _apiValidSeconds = value; }
        /// <summary>
        /// Sent both as a form field and inside the signed string, so the receiver must recompute
        /// the signature from this exact text.
        /// </summary>
        public string CurrentCulture { get => _currentCulture; set => _currentCulture = value; }
        /// <summary>
        /// Base address that CombineUri joins to each endpoint path. It may end with a slash or
        /// not.
        /// </summary>
        public string ServiceURL { get => _serviceUrl; set => _serviceUrl = value; }
        public string ApiKey { get => _apiKey; set => _apiKey = value; }
        /// <summary>
        /// Key for the HMAC in HashString. It is not added to the form; only the signature derived
        /// from it is sent.
        /// </summary>
        public string ApiSecret { get => _apiSecret; set => _apiSecret = value; }

        /// <summary>
        /// Only the factory is injected here. The remaining settings are assigned through the
        /// properties afterwards.
        /// </summary>
        public PrintService(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        #region ExpressBasePrintServiceApi

        /// <summary>
        /// Check the ExpressBasePrintService status
        /// </summary>
        public async Task<ServiceStatus> CheckStatusAsync(ServiceCheck serviceCheck)
        {
            // Relative path that CombineUri joins to ServiceURL. Each API method differs from the
            // others mainly in this value.
            string service_url = "/authadmin/api/checkstatus";

            // Holds the bytes of the serialized model, which are later sent as the multipart part
            // named data.
            System.IO.MemoryStream memStream = new System.IO.MemoryStream();
            // The string produced by SaveAsBytes().Serialize() is exactly what the data part
            // carries.
            string contentStr = serviceCheck.SaveAsBytes().Serialize();
            // ASCII yields one byte per char, so contentStr.Length is also the number of bytes
            // written.
            memStream.Write(Encoding.ASCII.GetBytes(contentStr), 0, contentStr.Length);

            MultipartFormDataContent content = new MultipartFormDataContent();
            // These three parameters are both signed and sent. Any entry added to this dictionary
            // before the Signature line becomes part of the signed string.
            Dictionary<string, string> requestParams = new Dictionary<string, string>
            {
                { "ApiKey", ApiKey },
                { "CurrentCulture", CurrentCulture },
                { "Expires", GetUnixTimestamp(DateTime.Now.AddSeconds(ApiValidSeconds)) }
            };
            // Keys are sorted and joined as key=value pairs with &, for example
            // ApiKey=k&CurrentCulture=en-US&Expires=86400. Values are inserted as they are,
            // without escaping.
            string rawData = string.Join("&", requestParams.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value));
            // Signature is added after rawData is built, so it is not part of the text it signs.
            // The data part, added below, is not part of rawData either.
            requestParams.Add("Signature", HashString(ApiSecret, rawData));
            // Each parameter, Signature included, becomes its own text field named by its key.
            foreach (var param in requestParams)
            {
                content.Add(new StringContent(param.Value), param.Key);
            }

            // The model bytes are added last, as a binary part named data.
            content.Add(new ByteArrayContent(memStream.ToArray()), "data");

            HttpClient http = _httpClientFactory.CreateClient();

            // Posts to ServiceURL joined with the endpoint path. The response body is then read as
            // text, whatever the status code.
            HttpResponseMessage response = await http.PostAsync(CombineUri(ServiceURL, service_url), content);

            var responseResult = await response.Content.ReadAsStringAsync();
            // A body that is not valid JSON makes JsonSerializer throw a JsonException, which
            // reaches the caller of this method.
            ServiceStatus result = JsonSerializer.Deserialize<ServiceStatus>(responseResult);
            return result;
        }

        /// <summary>
        /// Print one Html to pdf form
        /// </summary>
        /// <param name="convertSettings">The html string or url, paramters and convert settings </param>
        /// <returns>The convert result form pdf list</returns>
        public async Task<PrintServiceResult> PrintOneFormPdfAsync(HtmlToPdfModel convertSettings)
        {
            // Uses the same signed multipart flow as CheckStatusAsync, posted to the single-form
            // PDF print path and read back as PrintServiceResult.
            string service_url = "/authadmin/api/printonepdf";

            System.IO.MemoryStream memStream = new System.IO.MemoryStream();
            // The serialized HtmlToPdfModel becomes the data part.
            string contentStr = convertSettings.SaveAsBytes().Serialize();
            memStream.Write(Encoding.ASCII.GetBytes(contentStr), 0, contentStr.Length);

            MultipartFormDataContent content = new MultipartFormDataContent();
            Dictionary<string, string> requestParams = new Dictionary<string, string>
            {
                { "ApiKey", ApiKey },
                { "CurrentCulture", CurrentCulture },
                { "Expires", GetUnixTimestamp(DateTime.Now.AddSeconds(ApiValidSeconds)) }
            };
            // Produces the same canonical string as in CheckStatusAsync, because the three keys
            // are identical.
            string rawData = string.Join("&", requestParams.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value));
            requestParams.Add("Signature", HashString(ApiSecret, rawData));
            foreach (var param in requestParams)
            {
                content.Add(new StringContent(param.Value), param.Key);
            }

            content.Add(new ByteArrayContent(memStream.ToArray()), "data");

            HttpClient http = _httpClientFactory.CreateClient();

            // The URL is ServiceURL plus this method's path; a trailing slash on ServiceURL is
            // absorbed by CombineUri.
            HttpResponseMessage response = await http.PostAsync(CombineUri(ServiceURL, service_url), content);

            var responseResult = await response.Content.ReadAsStringAsync();
            // Uses the same deserialization as every print and convert method here, so all of them
            // share PrintServiceResult as their reply shape.
            PrintServiceResult result = JsonSerializer.Deserialize<PrintServiceResult>(responseResult);
            return result;
        }

        /// <summary>
        /// Print multi html to pdf form
        /// </summary>
        /// <param name="multiConvertSettings">The convert multi setting will be convert to a combined pdf file per import</param>
        /// <returns>The convert result, will be combined to one combined pdf file</returns>
        public async Task<PrintServiceResult> PrintMultiFormsPdfAsync(MultiHtmlToPdfModel multiConvertSettings)
        {
            // Posts a MultiHtmlToPdfModel. Apart from the path and the model type, the request is
            // built exactly like the single-form PDF call.
            string service_url = "/authadmin/api/printmultipdf";

            System.IO.MemoryStream memStream = new System.IO.MemoryStream();
            string contentStr = multiConvertSettings.SaveAsBytes().Serialize();
            memStream.Write(Encoding.ASCII.GetBytes(contentStr), 0, contentStr.Length);

            MultipartFormDataContent content = new MultipartFormDataContent();
            Dictionary<string, string> requestParams = new Dictionary<string, string>
            {
                { "ApiKey", ApiKey },
                { "CurrentCulture", CurrentCulture },
                { "Expires", GetUnixTimestamp(DateTime.Now.AddSeconds(ApiValidSeconds)) }
            };
            // Sorting makes the signed text independent of dictionary enumeration order, so sender
            // and receiver can build the same string.
            string rawData = string.Join("&", requestParams.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value));
            requestParams.Add("Signature", HashString(ApiSecret, rawData));
            foreach (var param in requestParams)
            {
                content.Add(new StringContent(param.Value), param.Key);
            }

            content.Add(new ByteArrayContent(memStream.ToArray()), "data");

            HttpClient http = _httpClientFactory.CreateClient();

            HttpResponseMessage response = await http.PostAsync(CombineUri(ServiceURL, service_url), content);

            var responseResult = await response.Content.ReadAsStringAsync();
            // A failed post or read throws before this line; only a successfully read body is
            // deserialized.
            PrintServiceResult result = JsonSerializer.Deserialize<PrintServiceResult>(responseResult);

            return result;

        }

        /// <summary>
        /// Print one Html to Pdf form, with test flag in request stream
        /// </summary>
        /// <param name="convertSettings">The html string or url, paramters and convert settings </param>
        /// <returns>The convert result form pdf list</returns>
        /// <remarks>
        /// This method is only used for printservice calling test, so PrintServiceController will return a test strings
        /// As this method will test the flows of printservice api call and model deserialize in Multimedia file upload
        /// </remarks>
        public async Task<PrintServiceResult> PrintPdfTestAsync(HtmlToPdfModel convertSettings)
        {
            // Test path. It is the only method that signs an extra IsTest parameter.
            string service_url = "/authadmin/api/printtestpdf";

            System.IO.MemoryStream memStream = new System.IO.MemoryStream();
            string contentStr = convertSettings.SaveAsBytes().Serialize();
            memStream.Write(Encoding.ASCII.GetBytes(contentStr), 0, contentStr.Length);

            MultipartFormDataContent content = new MultipartFormDataContent();
            // IsTest=1 is added before signing, so it is covered by the Signature and also sent as
            // its own form field.
            Dictionary<string, string> requestParams = new Dictionary<string, string>
            {
                { "ApiKey", ApiKey },
                { "CurrentCulture", CurrentCulture },
                { "Expires", GetUnixTimestamp(DateTime.Now.AddSeconds(ApiValidSeconds)) },
                { "IsTest", "1" }
            };
            // With four keys, the sorted string becomes
            // ApiKey=…&CurrentCulture=…&Expires=…&IsTest=1.
            string rawData = string.Join("&", requestParams.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value));
            requestParams.Add("Signature", HashString(ApiSecret, rawData));
            foreach (var param in requestParams)
            {
                content.Add(new StringContent(param.Value), param.Key);
            }

            content.Add(new ByteArrayContent(memStream.ToArray()), "data");

            HttpClient http = _httpClientFactory.CreateClient();

            HttpResponseMessage response = await http.PostAsync(CombineUri(ServiceURL, service_url), content);
            // The response is read immediately after the post, as in the other methods.
            var responseResult = await response.Content.ReadAsStringAsync();
            PrintServiceResult result = JsonSerializer.Deserialize<PrintServiceResult>(responseResult);

            return result;
        }

        /// <summary>
        /// Print one Html to docx form
        /// </summary>
        /// <param name="convertSettings">The html string or url, paramters and convert settings </param>
        /// <returns>The convert result form docx list</returns>
        public async Task<PrintServiceResult> PrintOneFormDocxAsync(HtmlToDocxModel convertSettings)
        {
            // Sends an HtmlToDocxModel to the single-form DOCX print path. The signing and form
            // layout match the PDF methods.
            string service_url = "/authadmin/api/printonedocx";

            System.IO.MemoryStream memStream = new System.IO.MemoryStream();
            // The serialized HtmlToDocxModel becomes the data part.
            string contentStr = convertSettings.SaveAsBytes().Serialize();
            memStream.Write(Encoding.ASCII.GetBytes(contentStr), 0, contentStr.Length);

            MultipartFormDataContent content = new MultipartFormDataContent();
            Dictionary<string, string> requestParams = new Dictionary<string, string>
            {
                { "ApiKey", ApiKey },
                { "CurrentCulture", CurrentCulture },
                { "Expires", GetUnixTimestamp(DateTime.Now.AddSeconds(ApiValidSeconds)) }
            };
            // The same three keys are signed as in the PDF calls, so one receiver-side check fits
            // all of them.
            string rawData = string.Join("&", requestParams.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value));
            requestParams.Add("Signature", HashString(ApiSecret, rawData));
            foreach (var param in requestParams)
            {
                content.Add(new StringContent(param.Value), param.Key);
            }

            content.Add(new ByteArrayContent(memStream.ToArray()), "data");

            HttpClient http = _httpClientFactory.CreateClient();

            HttpResponseMessage response = await http.PostAsync(CombineUri(ServiceURL, service_url), content);

            var responseResult = await response.Content.ReadAsStringAsync();
            PrintServiceResult result = JsonSerializer.Deserialize<PrintServiceResult>(responseResult);
            return result;
        }

        /// <summary>
        /// Print multi html to docx form.
        /// </summary>
        /// <param name="multiConvertSettings">The setting list will be combined to a single docx</param>
        /// <returns>The convert result, will be combined to one combined docx file</returns>
        public async Task<PrintServiceResult> PrintMultiFormsDocxAsync(MultiHtmlToDocxModel multiConvertSettings)
        {
            // Sends a MultiHtmlToDocxModel to the multi-form DOCX print path; the request layout
            // is unchanged.
            string service_url = "/authadmin/api/printmultidocx";

            System.IO.MemoryStream memStream = new System.IO.MemoryStream();
            string contentStr = multiConvertSettings.SaveAsBytes().Serialize();
            memStream.Write(Encoding.ASCII.GetBytes(contentStr), 0, contentStr.Length);

            MultipartFormDataContent content = new MultipartFormDataContent();
            Dictionary<string, string> requestParams = new Dictionary<string, string>
            {
                { "ApiKey", ApiKey },
                { "CurrentCulture", CurrentCulture },
                { "Expires", GetUnixTimestamp(DateTime.Now.AddSeconds(ApiValidSeconds)) }
            };
            // Expires comes from the local clock at the moment the request is built, so a request
            // built earlier but sent late may already be expired.
            string rawData = string.Join("&", requestParams.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value));
            requestParams.Add("Signature", HashString(ApiSecret, rawData));
            foreach (var param in requestParams)
            {
                content.Add(new StringContent(param.Value), param.Key);
            }

            content.Add(new ByteArrayContent(memStream.ToArray()), "data");

            HttpClient http = _httpClientFactory.CreateClient();

            HttpResponseMessage response = await http.PostAsync(CombineUri(ServiceURL, service_url), content);

            var responseResult = await response.Content.ReadAsStringAsync();
            PrintServiceResult result = JsonSerializer.Deserialize<PrintServiceResult>(responseResult);

            return result;
        }

        /// <summary>
        /// Convert one Html form to Docx form
        /// </summary>
        /// <param name="convertSettings">The html string or url, paramters and convert settings </param>
        /// <returns>The convert result form docx list</returns>
        public async Task<PrintServiceResult> ConvertHtmlToDocxAsync(HtmlToDocxModel convertSettings)
        {
            // Takes the same HtmlToDocxModel as PrintOneFormDocxAsync; only the endpoint path
            // differs on this side.
            string service_url = "/authadmin/api/convertonetodocx";

            System.IO.MemoryStream memStream = new System.IO.MemoryStream();
            string contentStr = convertSettings.SaveAsBytes().Serialize();
            memStream.Write(Encoding.ASCII.GetBytes(contentStr), 0, contentStr.Length);

            MultipartFormDataContent content = new MultipartFormDataContent();
            Dictionary<string, string> requestParams = new Dictionary<string, string>
            {
                { "ApiKey", ApiKey },
                { "CurrentCulture", CurrentCulture },
                { "Expires", GetUnixTimestamp(DateTime.Now.AddSeconds(ApiValidSeconds)) }
            };
            string rawData = string.Join("&", requestParams.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value));
            // The Signature is computed anew on every call, because Expires changes with the
            // clock.
            requestParams.Add("Signature", HashString(ApiSecret, rawData));
            foreach (var param in requestParams)
            {
                content.Add(new StringContent(param.Value), param.Key);
            }

            content.Add(new ByteArrayContent(memStream.ToArray()), "data");

            HttpClient http = _httpClientFactory.CreateClient();

            HttpResponseMessage response = await http.PostAsync(CombineUri(ServiceURL, service_url), content);

            var responseResult = await response.Content.ReadAsStringAsync();
            PrintServiceResult result = JsonSerializer.Deserialize<PrintServiceResult>(responseResult);

            return result;
        }

        /// <summary>
        /// convert multi Html forms to Docx file
        /// </summary>
        /// <param name="multiConvertSettings">Multi docx will be combined to a single docx</param>
        /// <returns>The convert result, will be combined to one combined docx file</returns>
        public async Task<PrintServiceResult> ConvertMultiHtmlToDocxAsync(MultiHtmlToDocxModel multiConvertSettings)
        {
            // Only the endpoint path differs from PrintMultiFormsDocxAsync.
            string service_url = "/authadmin/api/convertmultitodocx";

            System.IO.MemoryStream memStream = new System.IO.MemoryStream();
            string contentStr = multiConvertSettings.SaveAsBytes().Serialize();
            memStream.Write(Encoding.ASCII.GetBytes(contentStr), 0, contentStr.Length);

            MultipartFormDataContent content = new MultipartFormDataContent();
            Dictionary<string, string> requestParams = new Dictionary<string, string>
            {
                { "ApiKey", ApiKey },
                { "CurrentCulture", CurrentCulture },
                { "Expires", GetUnixTimestamp(DateTime.Now.AddSeconds(ApiValidSeconds)) }
            };
            string rawData = string.Join("&", requestParams.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value));
            requestParams.Add("Signature", HashString(ApiSecret, rawData));
            foreach (var param in requestParams)
            {
                content.Add(new StringContent(param.Value), param.Key);
            }

            content.Add(new ByteArrayContent(memStream.ToArray()), "data");

            HttpClient http = _httpClientFactory.CreateClient();

            HttpResponseMessage response = await http.PostAsync(CombineUri(ServiceURL, service_url), content);

            var responseResult = await response.Content.ReadAsStringAsync();
            PrintServiceResult result = JsonSerializer.Deserialize<PrintServiceResult>(responseResult);

            return result;
        }

        /// <summary>
        /// Convert one Html to Pdf form
        /// </summary>
        /// <param name="convertSettings">The html string or url, paramters and convert settings </param>
        /// <returns>The convert result form pdf list</returns>
        public async Task<PrintServiceResult> ConvertHtmlToPdfAsync(HtmlToPdfModel convertSettings)
        {
            // Only the endpoint path differs from PrintOneFormPdfAsync.
            string service_url = "/authadmin/api/convertonetopdf";

            System.IO.MemoryStream memStream = new System.IO.MemoryStream();
            string contentStr = convertSettings.SaveAsBytes().Serialize();
            memStream.Write(Encoding.ASCII.GetBytes(contentStr), 0, contentStr.Length);


            MultipartFormDataContent content = new MultipartFormDataContent();
            Dictionary<string, string> requestParams = new Dictionary<string, string>
            {
                { "ApiKey", ApiKey },
                { "CurrentCulture", CurrentCulture },
                { "Expires", GetUnixTimestamp(DateTime.Now.AddSeconds(ApiValidSeconds)) }
            };
            string rawData = string.Join("&", requestParams.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value));
            requestParams.Add("Signature", HashString(ApiSecret, rawData));
            foreach (var param in requestParams)
            {
                content.Add(new StringContent(param.Value), param.Key);
            }

            // The data part is added after the text fields, which keeps the same form order as the
            // other methods.
            content.Add(new ByteArrayContent(memStream.ToArray()), "data");

            HttpClient http = _httpClientFactory.CreateClient();

            HttpResponseMessage response = await http.PostAsync(CombineUri(ServiceURL, service_url), content);

            var responseResult = await response.Content.ReadAsStringAsync();
            PrintServiceResult result = JsonSerializer.Deserialize<PrintServiceResult>(responseResult);

            return result;
        }

        /// <summary>
        /// Convert multi Html forms to Pdf file
        /// </summary>
        /// <param name="multiConvertSettings">Muti pdfs will be combined to a single pdf</param>
        /// <returns>The convert result, will be combined to one combined pdf file</returns>
        public async Task<PrintServiceResult> ConvertMultiHtmlToPdfAsync(MultiHtmlToPdfModel multiConvertSettings)
        {
            // Only the endpoint path differs from PrintMultiFormsPdfAsync.
            string service_url = "/authadmin/api/convertmultitopdf";

            System.IO.MemoryStream memStream = new System.IO.MemoryStream();
            string contentStr = multiConvertSettings.SaveAsBytes().Serialize();
            memStream.Write(Encoding.ASCII.GetBytes(contentStr), 0, contentStr.Length);

            MultipartFormDataContent content = new MultipartFormDataContent();
            Dictionary<string, string> requestParams = new Dictionary<string, string>
            {
                { "ApiKey", ApiKey },
                { "CurrentCulture", CurrentCulture },
                { "Expires", GetUnixTimestamp(DateTime.Now.AddSeconds(ApiValidSeconds)) }
            };
            string rawData = string.Join("&", requestParams.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value));
            requestParams.Add("Signature", HashString(ApiSecret, rawData));
            foreach (var param in requestParams)
            {
                content.Add(new StringContent(param.Value), param.Key);
            }

            content.Add(new ByteArrayContent(memStream.ToArray()), "data");

            HttpClient http = _httpClientFactory.CreateClient();

            HttpResponseMessage response = await http.PostAsync(CombineUri(ServiceURL, service_url), content);

            var responseResult = await response.Content.ReadAsStringAsync();
            // Same result type and deserialization as the other print and convert methods.
            PrintServiceResult result = JsonSerializer.Deserialize<PrintServiceResult>(responseResult);

            return result;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Computes HMAC-SHA512 of rawData, keyed with the UTF-8 bytes of apiSecret, and returns
        /// the result as hexadecimal text. A null apiSecret makes GetBytes throw before any
        /// hashing.
        /// </summary>
        private string HashString(string apiSecret, string rawData)
        {
            byte[] secretBytes = Encoding.UTF8.GetBytes(apiSecret);
            HMACSHA512 hmac = new HMACSHA512(secretBytes);

            // Both the key and the message use UTF-8, so any non-ASCII culture or key text is
            // signed by its UTF-8 bytes.
            byte[] rawDataBytes = Encoding.UTF8.GetBytes(rawData);
            byte[] hashBytes = hmac.ComputeHash(rawDataBytes);
            // BitConverter writes uppercase byte pairs joined by dashes; for example, bytes 0A FF
            // become 0A-FF. Removing the dashes leaves 0AFF, so the 64-byte hash becomes 128
            // uppercase hex chars.
            string hashedString = BitConverter.ToString(hashBytes).Replace("-", string.Empty);
            return hashedString;
        }

        /// <summary>
        /// Converts an expiry time to whole seconds since the Unix epoch, returned as decimal text.
        /// </summary>
        private string GetUnixTimestamp(DateTime expireTime)
        {
            // A local time is shifted to UTC before the epoch is subtracted; a value already
            // marked Utc stays as it is. The long cast drops the fraction, so 86400.9 seconds
            // becomes 86400.
            return ((long)(expireTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

        /// <summary>
        /// Joins a base and a path with exactly one slash at the seam when at most one slash sits
        /// on each side of it.
        /// </summary>
        private string CombineUri(string baseUri, string relativeUri)
        {
            // Handles a base that already ends with a slash; the inner test decides whether one
            // slash must be removed.
            if (baseUri.EndsWith('/'))
            {
                if (relativeUri.StartsWith('/'))
                {
                    // Drops the base's last char, so x/ and /a give x/a. Only one slash is
                    // removed: x// and /a give x//a.
                    return baseUri[0..^1] + relativeUri;
                }
                // Only the base has the slash, so plain concatenation is enough: x/ and a give
                // x/a.
                return baseUri + relativeUri;
            }
            else
            {
                // An empty baseUri takes this branch and returns relativeUri unchanged when it
                // starts with a slash.
                if (relativeUri.StartsWith('/'))
                {
                    // Only the path has the slash: x and /a give x/a.
                    return baseUri + relativeUri;
                }
                // Neither side has a slash, so one is inserted: x and a give x/a.
                return baseUri + "/" + relativeUri;
            }
        }

        /// <summary>
        /// Get some ArrayList constant for PdfSetting
        /// </summary>
        /// <returns></returns>
        public static ArrayList ListPdfPageSize()
        {
            // Returns a new ArrayList on each call, holding seven anonymous objects with
            // sequential ids 0 to 6 and a page-size name. Because the element type is anonymous,
            // other code reads id and name only through reflection, dynamic or serialization.
            return (new ArrayList
                   {
                       new {id = 0 ,name="A5" },
                       new {id = 1 ,name="A4"},
                       new {id = 2 ,name="A3"},
                       new {id = 3 ,name="Letter"},
                       new {id = 4 ,name="Legal"},
                       new {id = 5 ,name="Tabloid"},
                       new {id = 6 ,name="Ledger"}
                   });
        }

        #endregion
    }
}
