/*
 * Turns an Azure IoT Hub device connection string into the values needed to log in over MQTT and a
 * shared access signature token. It also derives a device key from a group key by HMAC-SHA256.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace App6
{
    public static class SharedAccessSignatureBuilder
    {
        /// <summary>
        /// Splits only on the first '=', so base64 padding in a value survives. Pieces without '='
        /// are dropped, and a repeated name makes ToDictionary throw.
        /// </summary>
        public static Dictionary<string, string> GetPartsFromConnectionString(string connectionString)
            => (connectionString ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2)).Where(p => p.Length == 2)
                .ToDictionary(p => p[0].Trim(), p => p[1].Trim());

        public static string GetSASToken(string resource, string key, string policy, int hours)
        {
            // A base64 decode never yields more bytes than it has input characters, so this buffer
            // is large enough; only the first length bytes become the key.
            var keyBytes = new byte[(key ?? "").Length];
            // A missing or non-base64 key returns an empty token rather than throwing.
            if (string.IsNullOrEmpty(key) || !Convert.TryFromBase64String(key, keyBytes, out int length))
                return string.Empty;

            var expiry = DateTimeOffset.UtcNow.AddHours(hours).ToUnixTimeSeconds().ToString();
            var encodedResource = WebUtility.UrlEncode(resource);
            using (var hmac = new HMACSHA256(keyBytes.Take(length).ToArray()))
            {
                // Signs the URL-encoded resource, a newline and the expiry in Unix seconds. The
                // signature is URL-encoded again because base64 may contain '+', '/' and '='.
                var sig = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(encodedResource + "\n" + expiry)));
                var token = $"SharedAccessSignature sr={encodedResource}&sig={WebUtility.UrlEncode(sig)}&se={expiry}";
                return string.IsNullOrEmpty(policy) ? token : token + "&skn=" + policy;
            }
        }

        public static string GetSASTokenFromConnectionString(string connectionString, int hours = 24)
            => GetMqttInfoFromConnectionString(connectionString, hours).sasToken;

        public static (string hostname, string deviceId, string username, string sasToken) GetMqttInfoFromConnectionString(string connectionString, int hours = 24)
        {
            var parts = GetPartsFromConnectionString(connectionString);
            if (!parts.TryGetValue("HostName", out string hostname) || !parts.TryGetValue("DeviceId", out string deviceId))
                throw new ArgumentException("The connection string needs HostName and DeviceId.");
            // The key is optional; without it the returned token is empty.
            parts.TryGetValue("SharedAccessKey", out string key);
            return (hostname, deviceId, $"{hostname}/{deviceId}/?api-version=2021-04-12", GetSASToken($"{hostname}/devices/{deviceId}", key, null, hours));
        }

        /// <summary>
        /// The result is base64(HMAC-SHA256(decoded group key, UTF-8 device id)). A group key that
        /// is not base64 makes FromBase64String throw.
        /// </summary>
        public static string ComputeSignature(string groupKey, string deviceId)
        {
            using (var hmac = new HMACSHA256(Convert.FromBase64String(groupKey)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(deviceId)));
        }
    }
}
