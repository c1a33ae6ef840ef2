/*
 * Sends usage counters and tracking events over HTTP using RestSharp. SendAnalytics issues a GET
 * to a counter endpoint with a fixed version string, the partner id, the event name, an optional
 * user id, a count, an optional machine id and optional extra name/value pairs. SendAnalyticsAsync
 * runs SendAnalytics on a new thread. SendTracking posts a JSON body to a separate endpoint. Both
 * base URLs can be replaced through environment variables, and both senders log failures instead
 * of throwing them.
 */
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Helper;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using RestSharp;
using System;
using System.Collections.Generic;

namespace AllaRel
{
    class UpdaterAnalytics
    {
        const string kAnalyticsBaseUrl = "http://analytics.example/";
        const string kTrackingBaseUrl = "https://tracking.example/";
        private static ILogger s_Logger = LogHelper.GetLogger();
        private const string kShortVersion = "0.304.0";
        static readonly int kPartnerId;
        /// <summary>
        /// Runs once before first use. If the registry lookup throws, kPartnerId keeps 0 and every
        /// counter is sent with PartnerID=0.
        /// </summary>
        static UpdaterAnalytics()
        {
            kPartnerId = 0;
            try
            {
                kPartnerId = PartnersHelper.FetchPartnerIdFromLocalMachineRegistry();
            }
            catch (Exception)
            {
            }
        }

        public static void SendAnalyticsAsync(eUpdaterAnalytics i_Analytics, IxneviaInfoBase ixneviaInfo = null)
        {
            // A new Thread is a foreground thread by default, so the process does not exit until
            // the request finishes. The extra pairs are left out and the value defaults to 1.
            System.Threading.Thread t = new System.Threading.Thread(() => { SendAnalytics(ixneviaInfo, i_Analytics); });
            t.Start();
        }

        public static void SendAnalytics(IxneviaInfoBase ixneviaInfo, eUpdaterAnalytics i_Analytics, Dictionary<string, string> i_Extra = null, int value = 1)
        {
            try
            {
                s_Logger.LogInfo("Sending analytics: {0}", i_Analytics.ToString());
                // The environment variable is read on every call; when it is set, it fully
                // replaces the default base URL.
                RestClient client = new RestClient(Environment.GetEnvironmentVariable("ALLAREL_ANALYTICS_URL") ?? kAnalyticsBaseUrl);
                // Because the method is GET, every parameter added below travels in the query
                // string.
                RestRequest request = new RestRequest("analytics/Counter", Method.GET);
                request.AddParameter("CurrentVersion", kShortVersion);
                request.AddParameter("PartnerID", kPartnerId);
                request.AddParameter("Name", i_Analytics.ToString());
                // A null ixneviaInfo or an empty UID leaves UserName out rather than sending it
                // empty.
                var UID = ixneviaInfo?.GetUID();
                if (!String.IsNullOrEmpty(UID))
                {
                    request.AddParameter("UserName", UID);
                }
                // Callers that omit value send 1, so each call counts as one occurrence.
                request.AddParameter("Value", value.ToString());
                
                // send machine unique id (MUID) as parameter
                var MachineUniqueId = IxneviaInfoBase.ReadMachineUniqueIdFromRegistry();
                if (!String.IsNullOrEmpty(MachineUniqueId))
                    request.AddParameter("MUID", MachineUniqueId);

                if (i_Extra != null && i_Extra.Count > 0)
                {
                    // Each pair becomes an object in an array: an entry a→1 turns into
                    // [{"Name":"a","Value":"1"}], which is then URL-encoded into the single Extra
                    // parameter.
                    JsonArray extraArr = new JsonArray();
                    foreach (var kvp in i_Extra)
                    {
                        var arrElement = new JsonObject();
                        arrElement.Add("Name", kvp.Key);
                        arrElement.Add("Value", kvp.Value);
                        extraArr.Add(arrElement);
                    }
                    request.AddParameter("Extra", IxneVia.Client.CommonUtils.Helper.HttpUtility.UrlEncode(extraArr.ToString()));
                }


                // The call is synchronous. Transport failures are reported through ErrorException
                // rather than thrown, so they end up in the branch below alongside HTTP error
                // statuses.
                IRestResponse response = client.Execute(request);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    s_Logger.LogErrorEx(String.Format("Error sending analytics: {0}", response.ErrorException), response.ErrorException);
                }
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("Failed to send analytic", e);
            }
        }

        public static void SendTracking(IxneviaInfoBase ixneviaInfo, eIxneviaTracking trackEvent, string extra, int? value)
        {
            try
            {
                s_Logger.LogInfo("Sending tracking: {0}", trackEvent.ToString());
                RestClient client = new RestClient(Environment.GetEnvironmentVariable("ALLAREL_TRACKING_URL") ?? kTrackingBaseUrl);
                // This is POSTed as JSON, with the Stats=true flag fixed in the resource path.
                RestRequest request = new RestRequest("tracking/InsertStats?Stats=true", Method.POST);
                request.RequestFormat = DataFormat.Json;
                // Unlike SendAnalytics, ixneviaInfo must be non-null here; a null makes GetUID
                // throw, which ends up in the catch below. A null extra becomes "" and a null
                // value becomes 1.
                request.AddBody(new
                {
                    UserName = ixneviaInfo.GetUID() ?? "",
                    EventID = (int)trackEvent,
                    Extra = extra ?? "",
                    Value = value ?? 1
                });
                // Unlike analytics, there is no thread wrapper, so this blocks the calling thread
                // until the server answers or the request fails.
                IRestResponse response = client.Execute(request);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    s_Logger.LogErrorEx(String.Format("Error sending analytics: {0}", response.ErrorException), response.ErrorException);
                }
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("Failed to send tracking", e);
            }
        }
    }
}
