/*
 * Tests UpdaterAnalytics against a local HttpListener whose address is placed in an environment
 * variable before each send. Each send runs on its own task, and the test inspects the one request
 * that arrives. SendAnalytics makes a GET with query parameters. SendTracking makes a POST with a
 * JSON body and sends nothing for a null info. Neither throws when the server answers 500. The
 * constructor writes PartnerID and MUID before any send; Dispose closes the user key before
 * MachineKey deletes the keys.
 */
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace AllaRel.Tests
{
    public class UpdaterAnalyticsTests : MachineKey
    {
        private readonly ClientIxneviaInfo _info;

        public UpdaterAnalyticsTests()
        {
            // UpdaterAnalytics reads PartnerID once, when the class is first used.
            SetMachineValue("PartnerID", 7);
            SetMachineValue("MUID", "machine-1");
            // The UID written here comes back as the UserName parameter and as the UserName field.
            _info = new ClientIxneviaInfo(createIfNotExist: true) { UID = "user-1" };
        }

        public override void Dispose()
        {
            _info.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Points the address setting at a listener on 127.0.0.1, runs the send and gives the request
        /// that arrived with its body, or null when the send ended without one.
        /// </summary>
        private static Tuple<HttpListenerRequest, string> Exchange(string setting, HttpStatusCode answer, Action send)
        {
            // Port 0 lets the system pick a free port; the probe stops at once so that
            // HttpListener can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // Environment variables are process-wide, so the send started next finds this
                // listener's address.
                Environment.SetEnvironmentVariable(setting, url);
                Task<HttpListenerContext> arrived = listener.GetContextAsync();
                Task sender = Task.Run(send);
                // Waits up to 20 seconds for whichever comes first: the request arriving or the
                // send ending without one.
                Task.WaitAny(new Task[] { arrived, sender }, 20000);
                if (!arrived.IsCompleted)
                {
                    // No request arrived, so waiting on the send rethrows any exception it raised
                    // and the test fails there.
                    sender.Wait();
                    return null;
                }

                HttpListenerContext context = arrived.Result;
                // The body is read before the reply, and the reply's status, such as 500 in the
                // error test, is what the send receives.
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.StatusCode = (int)answer;
                context.Response.Close();
                // The send must finish within 20 seconds of the response closing; if it threw,
                // Wait raises AggregateException.
                Assert.True(sender.Wait(20000));
                return Tuple.Create(context.Request, body);
            }
        }

        [Fact]
        public void SendAnalyticsSendsTheCounterWithItsParameters()
        {
            var extra = new Dictionary<string, string> { { "reason", "a b" } };
            var request = Exchange("ALLAREL_ANALYTICS_URL", HttpStatusCode.OK, () => UpdaterAnalytics.SendAnalytics(_info, eUpdaterAnalytics.FailedRegisteringSchedualTask, extra)).Item1;

            Assert.Equal("GET", request.HttpMethod);
            Assert.Equal("/analytics/Counter", request.Url.AbsolutePath);
            var query = request.QueryString;
            Assert.Equal("FailedRegisteringSchedualTask", query["Name"]);
            Assert.Equal("1", query["Value"]);
            Assert.Equal("0.304.0", query["CurrentVersion"]);
            // 7 is the PartnerID that the constructor wrote to the machine key.
            Assert.Equal("7", query["PartnerID"]);
            Assert.Equal("machine-1", query["MUID"]);
            Assert.Equal("user-1", query["UserName"]);
            // The extra dictionary arrives as a JSON array of Name/Value pairs, and the space in
            // "a b" survives the encoding.
            Assert.Equal("[{\"Name\":\"reason\",\"Value\":\"a b\"}]", WebUtility.UrlDecode(query["Extra"]));

            // An empty UID removes the UserName parameter, and a call without extras sends no
            // Extra parameter.
            _info.UID = "";
            request = Exchange("ALLAREL_ANALYTICS_URL", HttpStatusCode.OK, () => UpdaterAnalytics.SendAnalytics(_info, eUpdaterAnalytics.FailedRegisteringSchedualTask)).Item1;
            Assert.Null(request.QueryString["UserName"]);
            Assert.Null(request.QueryString["Extra"]);
        }

        [Fact]
        public void SendTrackingPostsTheEventWithDefaultsAndSendsNothingWithoutInfo()
        {
            // A null extra and a null value give the body the defaults Extra "" and Value 1.
            var exchange = Exchange("ALLAREL_TRACKING_URL", HttpStatusCode.OK, () => UpdaterAnalytics.SendTracking(_info, (eIxneviaTracking)12, null, null));

            Assert.Equal("POST", exchange.Item1.HttpMethod);
            Assert.Equal("/tracking/InsertStats?Stats=true", exchange.Item1.Url.PathAndQuery);
            var body = JObject.Parse(exchange.Item2);
            Assert.Equal("user-1", (string)body["UserName"]);
            Assert.Equal(12, (int)body["EventID"]);
            Assert.Equal("", (string)body["Extra"]);
            Assert.Equal(1, (int)body["Value"]);

            // A null info sends no request, so Exchange returns null once the send has ended.
            Assert.Null(Exchange("ALLAREL_TRACKING_URL", HttpStatusCode.OK, () => UpdaterAnalytics.SendTracking(null, (eIxneviaTracking)12, null, null)));
        }

        [Fact]
        public void AServerErrorMakesNeitherSendThrow()
        {
            // A 500 still produces a request, and Exchange's final Wait would fail the test if the
            // send threw.
            Assert.NotNull(Exchange("ALLAREL_ANALYTICS_URL", HttpStatusCode.InternalServerError, () => UpdaterAnalytics.SendAnalytics(_info, eUpdaterAnalytics.FailedRegisteringSchedualTask)));
            Assert.NotNull(Exchange("ALLAREL_TRACKING_URL", HttpStatusCode.InternalServerError, () => UpdaterAnalytics.SendTracking(_info, (eIxneviaTracking)12, "x", 2)));
        }
    }
}
