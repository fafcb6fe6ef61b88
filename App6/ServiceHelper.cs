/*
 * Static HTTP helpers let a device talk to an Azure IoT hub and the device provisioning service
 * over REST, with no SDK client. Connection strings are split into parts by
 * SharedAccessSignatureBuilder, and those parts feed the address builders and SAS tokens.
 * GetDeviceConnectionString can turn JSON connect info into a hub connection string by registering
 * through GetDeviceHubAsync. UploadOrDownloadFile chains a hub request, a blob request and a hub
 * notification. Each method creates and disposes its own HttpClient, so headers set in one call
 * never carry into another.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace App6
{
    public static class ServiceHelper
    {
        /// <summary>
        /// Runs a three-step exchange: POST the blob name to the hub files endpoint to get storage
        /// coordinates, then PUT data to or GET text from that blob, then POST a completion
        /// notification. Returns null after an upload and the blob text after a download; data is
        /// ignored when downloading.
        /// </summary>
        public static string UploadOrDownloadFile(string deviceConnectionString, string filename, string data, bool isUpload = true)
        {
            // The same hub token is used for the first request and again for the notification in
            // the finally block.
            var sas = SharedAccessSignatureBuilder.GetSASTokenFromConnectionString(deviceConnectionString, 24);
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", sas);
                HttpContent content = new StringContent("{\"blobName\":\"" + filename + "\"}", Encoding.UTF8, "application/json");
                content.Headers.Add("Content-Encoding", "utf-8");
                content.Headers.Add("iothub-app-simulator", "app6");
                // GetDeviceUploadFileAddress returns an empty string when HostName or DeviceId is
                // missing from the connection string, so this request fails instead of being sent.
                HttpResponseMessage response = httpClient.PostAsync(ServiceHelper.GetDeviceUploadFileAddress(deviceConnectionString), content).Result;
                response.EnsureSuccessStatusCode();
                var responseJson = response.Content.ReadAsStringAsync().Result;
                // Only these five properties are read from the hub reply, and their names must
                // match its JSON keys.
                var sasURI = JsonConvert.DeserializeAnonymousType(responseJson,
                    new
                    {
                        correlationId = "",
                        hostName = "",
                        containerName = "",
                        blobName = "",
                        sasToken = ""
                    }
                );
                try
                {
                    // The hub token is taken off before the storage call because the blob URL
                    // carries its own sasToken; storage requires the blockblob type header on a
                    // PUT.
                    httpClient.DefaultRequestHeaders.Remove("Authorization");
                    httpClient.DefaultRequestHeaders.Add("x-ms-blob-type", "blockblob");
                    if (isUpload)
                    {
                        content = new StringContent(data, Encoding.UTF8, "application/json");
                        response = httpClient.PutAsync("https://" + sasURI.hostName + "/" + sasURI.containerName + "/" + sasURI.blobName + sasURI.sasToken, content).Result;
                        response.EnsureSuccessStatusCode();
                        return null;
                    }
                    else
                    {
                        response = httpClient.GetAsync("https://" + sasURI.hostName + "/" + sasURI.containerName + "/" + sasURI.blobName + sasURI.sasToken).Result;
                        response.EnsureSuccessStatusCode();
                        return response.Content.ReadAsStringAsync().Result;
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    // Runs on success and on failure, so the hub is notified either way. The
                    // reported status is from the last response assigned: the blob response, or
                    // the earlier hub response if the blob call threw before returning.
                    // Authorization is added back because it was removed for storage.
                    httpClient.DefaultRequestHeaders.Add("Authorization", sas);
                    content = new StringContent(JsonConvert.SerializeObject(new { correlationId = sasURI.correlationId, statusCode = (uint)response.StatusCode, isSuccess = response.IsSuccessStatusCode }), Encoding.UTF8, "application/json");
                    // Passing "notifications" extends the path to
                    // .../files/notifications?api-version=2021-04-12.
                    response = httpClient.PostAsync(ServiceHelper.GetDeviceUploadFileAddress(deviceConnectionString, "notifications"), content).Result;
                    response.EnsureSuccessStatusCode();
                }
            }
        }

        /// <summary>
        /// Sends the caller's token unchanged as the Authorization header and throws on any
        /// non-success status before reading the body.
        /// </summary>
        public static async Task<string> Get(string url, string sastoken)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", sastoken);
                HttpResponseMessage response = await httpClient.GetAsync(url);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// Despite its name, querystring is sent as the JSON body of a POST, not appended to the
        /// URL.
        /// </summary>
        public static async Task<string> Query(string url, string sastoken, string querystring)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", sastoken);
                HttpContent content = new StringContent(querystring, Encoding.UTF8, "application/json");
                HttpResponseMessage response = await httpClient.PostAsync(url, content);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// Sends payload as one JSON telemetry message; componentName, when given, goes in the
        /// dt-subject header.
        /// </summary>
        public static void SendTelemetryData(string requestUri, string sasToken, JObject payload, string componentName = null)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", sasToken);
                if (!String.IsNullOrEmpty(componentName))
                    httpClient.DefaultRequestHeaders.Add("dt-subject", componentName);
                // An _eventcreationtime property is moved out of the body into the creation-time
                // header, which also removes it from the caller's JObject.
                if (payload.ContainsKey("_eventcreationtime"))
                {
                    httpClient.DefaultRequestHeaders.Add("iothub-app-iothub-creation-time-utc", payload["_eventcreationtime"].Value<string>());
                    payload.Remove("_eventcreationtime");
                }
                HttpContent content = new StringContent(payload.ToString(), Encoding.UTF8, "application/json");
                content.Headers.Add("Content-Encoding", "utf-8");
                content.Headers.Add("iothub-app-simulator", "app6");
                // Blocks until the POST completes; only the status is checked and the response
                // body is never read.
                var response = httpClient.PostAsync(requestUri, content);
                response.Result.EnsureSuccessStatusCode();
            }
        }

        public static string GetDeviceUploadFileAddress(string connectionString, string notifications = "")
        {
            var parts = SharedAccessSignatureBuilder.GetPartsFromConnectionString(connectionString);
            if (parts.ContainsKey("HostName") && parts.ContainsKey("DeviceId"))
                return "https://" + parts["HostName"] + "/devices/" + parts["DeviceId"] + "/files/" + notifications + "?api-version=2021-04-12";
            else
                return String.Empty;
        }

        public static string GetDeviceSendAddress(string connectionString)
        {
            var parts = SharedAccessSignatureBuilder.GetPartsFromConnectionString(connectionString);
            if (parts.ContainsKey("HostName") && parts.ContainsKey("DeviceId"))
                return "https://" + parts["HostName"] + "/devices/" + parts["DeviceId"] + "/messages/events?api-version=2021-04-12";
            else
                return String.Empty;
        }

        /// <summary>
        /// JSON input with a ScopeId triggers a blocking device registration. Non-JSON text
        /// containing both "HostName" and "DeviceId" is returned unchanged. Anything else,
        /// including JSON without a ScopeId, gives null.
        /// </summary>
        public static string GetDeviceConnectionString(string text, string modelId = null)
        {
            if (text.IsJson())
            {
                var ci = Newtonsoft.Json.JsonConvert.DeserializeObject<ConnectInfo>(text);
                if (ci != null && !String.IsNullOrEmpty(ci?.ScopeId))
                {
                    // A ModelId inside the JSON takes precedence over the modelId argument.
                    ci.ModelId = ci?.ModelId ?? modelId;
                    var registrationResult = ServiceHelper.GetDeviceHubAsync(ci.ScopeId, ci.DeviceId, ci.DeviceKey, ci.ModelId).Result;
                    var registrationState = registrationResult["registrationState"].Value<JObject>();
                    // The hub assigned by provisioning becomes HostName, and the device key is
                    // reused as SharedAccessKey.
                    return $"HostName={registrationState["assignedHub"]};DeviceId={ci.DeviceId};SharedAccessKey={ci.DeviceKey}";
                }
                else
                    return null;
            }
            else if (text.IndexOf("HostName") >= 0 && text.IndexOf("DeviceId") >= 0)
                return text;
            else
                return null;
        }

        /// <summary>
        /// Registers deviceId under scopeId and polls until the service reports a final state. An
        /// empty SAS token means deviceKey is read as a certificate reference, not as a key.
        /// </summary>
        public static async Task<JObject> GetDeviceHubAsync(string scopeId, string deviceId, string deviceKey, string cmid = null, string certificatesPathName = null, int retryCounter = 10, int pollingTimeInSeconds = 3)
        {
            // Only lowercase letters, digits and hyphens are accepted: "dev-01" passes, while
            // "Dev_01" throws before any request is made.
            if (!Regex.IsMatch(deviceId, "^[a-z0-9\\-]+$"))
                throw new Exception("Invalid format: DeviceID must be alphanumeric, lowercase, and may contain hyphens");
            var address = "https://global.azure-devices-provisioning.net/" + scopeId + "/registrations/" + deviceId + "/register?api-version=2019-03-31";
            var sas = SharedAccessSignatureBuilder.GetSASToken(scopeId + "/registrations/" + deviceId, deviceKey, "registration", 24);

            HttpClientHandler handler = new HttpClientHandler();
            if (String.IsNullOrEmpty(sas))
            {
                // The split yields at most three parts and the third keeps its spaces, so "My
                // CurrentUser CN=device one" gives ["My", "CurrentUser", "CN=device one"]. One or
                // two parts mean a certificate file with an optional password.
                var parts = deviceKey.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Count() <= 2)
                {
                    var certificateFile = parts.FirstOrDefault();
                    var password = parts.Count() == 2 ? parts.LastOrDefault() : String.Empty;
                    // A "./" prefix is resolved against certificatesPathName: "/certs/" with
                    // "./dev.pfx" becomes "/certs/dev.pfx".
                    if (certificateFile.StartsWith("./") && certificatesPathName != null)
                        certificateFile = certificatesPathName.TrimEnd('/', '\\') + '/' + certificateFile.Substring(2);
                    handler.ClientCertificates.Add(new X509Certificate2(certificateFile, password));
                }
                else
                {
                    // Both "StoreName.My" and "My" parse, because the enum prefix is stripped
                    // before Enum.Parse.
                    using (var store = new X509Store((StoreName)Enum.Parse(typeof(StoreName), parts[0].Replace("StoreName.", "")), (StoreLocation)Enum.Parse(typeof(StoreLocation), parts[1].Replace("StoreLocation.", ""))))
                    {
                        store.Open(OpenFlags.ReadOnly);
                        // The first certificate wins if its thumbprint matches case-insensitively
                        // or if a comma-separated subject element exactly equals the third part,
                        // such as "CN=dev1".
                        var cert = store.Certificates
                                        .OfType<X509Certificate2>()
                                        .FirstOrDefault(x => String.Compare(x.Thumbprint, parts[2], ignoreCase: true) == 0 ||
                                                                x.Subject.Split(',').Select(i => i.Trim()).ToList().Contains(parts[2]));
                        handler.ClientCertificates.Add(cert ?? throw new Exception("Certificate not found"));
                    }
                }
            }
            using (HttpClient httpClient = new HttpClient(handler))
            {
                if (!String.IsNullOrEmpty(sas))
                    httpClient.DefaultRequestHeaders.Add("Authorization", sas);
                httpClient.DefaultRequestHeaders.Add("accept", "application/json");
                // A "dtmi:" id becomes a modelId object, a "urn:" id becomes the older interfaces
                // form, and anything else sends no payload.
                var jsontext = String.IsNullOrEmpty(cmid) ? null :
                                    (cmid.StartsWith("dtmi:") ? "{ \"modelId\": \"" + cmid + "\" }" :
                                        (cmid.StartsWith("urn:") ? "{ \"__iot:interfaces\": { \"CapabilityModelId\":\"" + cmid + "\"} }" : null));
                var content = new StringContent(JsonConvert.SerializeObject(new { registrationId = deviceId, payload = jsontext }), Encoding.UTF8, "application/json");
                var response = await httpClient.PutAsync(address, content);
                var type = new
                {
                    errorCode = "",
                    errorMessage = "",
                    message = "",
                    status = "",
                    operationId = "",
                    registrationState = new JObject()
                };
                do
                {
                    var result = await response.Content.ReadAsStringAsync();
                    dynamic operationStatus = JsonConvert.DeserializeAnonymousType(result, type);
                    // A service errorCode is checked before the HTTP status, so its message is
                    // raised instead of a generic status error.
                    if (!String.IsNullOrEmpty(operationStatus.errorCode))
                        throw new Exception($"{operationStatus.errorCode} - {operationStatus.message}");
                    response.EnsureSuccessStatusCode();
                    // While the status is "assigning", the loop waits pollingTimeInSeconds and
                    // then fetches the operation status by operationId.
                    if (operationStatus.status == "assigning")
                    {
                        System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(pollingTimeInSeconds)).Wait();
                        address = String.Format("https://global.azure-devices-provisioning.net/{0}/registrations/{1}/operations/{2}?api-version=2019-03-31",
                                    scopeId, deviceId, operationStatus.operationId);
                        response = await httpClient.GetAsync(address);
                    }
                    else
                    {
                        if (operationStatus.status == "assigned")
                            return JObject.FromObject(new { registrationState = operationStatus.registrationState, sas = sas });
                        throw new Exception($"{operationStatus.status}: {operationStatus.registrationState.errorCode} - {operationStatus.registrationState.errorMessage}");
                    }
                } while (--retryCounter > 0);
                throw new Exception("Registration device status retry timeout exprired, try again.");
            }
        }
    }
}
