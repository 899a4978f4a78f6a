/*
 * Reports usage to a Matomo analytics server, one blocking GET per call. The constructor fixes the
 * endpoint, the site, the app and screen details and a visitor id derived from a fingerprint. Each
 * public method fills in only its own parameters and passes them to Send, which adds the shared
 * ones, builds the query string and turns the response or any exception into a TrackerResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace MideRia.Tools
{
    /// <summary>
    /// Analytics client: each call sends one request of the analytics server's HTTP tracking API
    /// (GET serverUrl/matomo.php) and reports how it went in a TrackerResult.
    /// </summary>
    public class Tracker
    {
        /// <summary>
        /// One static client is shared by every instance; a timeout surfaces as
        /// TaskCanceledException, which Send files as WebException.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        private readonly string endpoint;
        private readonly string appVersion;
        private readonly string visitorId;
        private readonly string userId;
        private readonly int siteId;
        private readonly string appName;
        private readonly string resolution;

        public Tracker(string serverUrl, string appVersion, string fingerprint, string userId, int siteId,
            string appName, int resolutionX, int resolutionY)
        {
            endpoint = serverUrl?.TrimEnd('/') + "/matomo.php";
            this.appVersion = appVersion;
            this.userId = userId;
            this.siteId = siteId;
            this.appName = appName;
            resolution = resolutionX + "x" + resolutionY;
            // The server wants a visitor id of 16 hex characters that never changes for a user.
            byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(fingerprint ?? string.Empty));
            // SHA-1 gives 40 hex characters; the first 16, lowercased, are the same for the same
            // fingerprint, and a null fingerprint is hashed as an empty string.
            visitorId = Convert.ToHexString(hash).Substring(0, 16).ToLowerInvariant();
        }

        /// <summary>
        /// The enum member's name becomes the page title.
        /// </summary>
        internal TrackerResult SendOperation(WPS_OP op) => SendCustomOperation(op.ToString());

        /// <summary>A page view whose title is the operation, e.g. "OCR/en/To_App".</summary>
        public TrackerResult SendCustomOperation(string operation)
        {
            return Send(new Dictionary<string, string> { { "action_name", operation } }, operation);
        }

        /// <summary>A content impression of the ad shown at adLocation.</summary>
        public TrackerResult SendAdView(string adLocation)
        {
            return Send(new Dictionary<string, string> { { "c_n", adLocation }, { "c_p", WPS_OP.AD.ToString() } }, WPS_OP.AD + "/" + adLocation);
        }

        /// <summary>An event in the "Error" category: action is the module, name the title and message.</summary>
        public TrackerResult SendErrorLog(string moduleName, string errorMessage, string title)
        {
            // With title "Scan" and message "timeout" the name is "Scan: timeout"; without a title
            // it is the message alone.
            string name = string.IsNullOrEmpty(title) ? errorMessage : title + ": " + errorMessage;
            return SendEvent("Error", moduleName, name, 1);
        }

        public TrackerResult SendEvent(string category, string action, string name, int value)
        {
            var query = new Dictionary<string, string> { { "e_c", category }, { "e_a", action }, { "e_v", value.ToString() } };
            if (!string.IsNullOrEmpty(name))
                query.Add("e_n", name);
            return Send(query, category + "/" + action);
        }

        private TrackerResult Send(Dictionary<string, string> query, string path)
        {
            var result = new TrackerResult();
            try
            {
                // Indexer assignment, so these shared parameters overwrite any same-named key a
                // caller put in.
                query["idsite"] = siteId.ToString();
                query["rec"] = "1";
                query["apiv"] = "1";
                query["send_image"] = "0";
                query["_id"] = visitorId;
                // A fresh random number makes otherwise identical requests differ.
                query["rand"] = Random.Shared.Next().ToString();
                query["res"] = resolution;
                query["url"] = "app://" + appName + "/" + path;
                query["ua"] = appName + "/" + appVersion;
                if (!string.IsNullOrEmpty(userId))
                    query["uid"] = userId;
                // Only values are escaped, with null sent as empty; the keys are fixed ASCII
                // names.
                string uri = endpoint + "?" + string.Join("&", query.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
                // Sent synchronously: the caller's thread waits for the response or the 15-second
                // timeout.
                using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
                using (HttpResponseMessage response = client.Send(request))
                {
                    result.StatusCode = (short)response.StatusCode;
                    result.Message = response.ReasonPhrase;
                    // An HTTP error status does not throw; it is recorded as WebException with its
                    // code and reason phrase.
                    result.ExcptionType = response.IsSuccessStatusCode ? TrackerExcptionType.Success : TrackerExcptionType.WebException;
                }
            }
            catch (Exception ex)
            {
                result.Message = ex.Message;
                // The inner exception is checked before the outer type, so an HttpRequestException
                // caused by a TLS or socket failure counts as SSLException or SocketException, and
                // only other request failures and timeouts count as WebException.
                if (ex is ArgumentException || ex is InvalidOperationException || ex is UriFormatException)
                    result.ExcptionType = TrackerExcptionType.ArgumentExcption;
                else if (ex.InnerException is AuthenticationException)
                    result.ExcptionType = TrackerExcptionType.SSLException;
                else if (ex.InnerException is SocketException)
                    result.ExcptionType = TrackerExcptionType.SocketException;
                else if (ex is HttpRequestException || ex is TaskCanceledException)
                    result.ExcptionType = TrackerExcptionType.WebException;
                else
                    result.ExcptionType = TrackerExcptionType.OtherException;
            }
            return result;
        }
    }
}
