/*
 * Runs VersionInfoRepository.GetVersionInfo against a local HttpListener bound to the scheme, host
 * and port of the configured version API URL. One test expects a newer version to be returned and
 * kept on the shared instance. The other expects an invalid body, a missing server and a cancel
 * each to come back as a failed WebApiResponse, with no exception escaping. Both go through the
 * same SharedInstance, so its stored result and Cancel apply across calls.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using QuaroTia.Models.Connection;
using QuaroTia.Models.Repository;
using QuaroTia.Properties;
using Xunit;

namespace QuaroTia.Tests
{
    public class VersionCheckTests
    {
        /// <summary>
        /// Answers every request at the update service's address with the given status and body,
        /// or never answers when body is null.
        /// </summary>
        private static HttpListener Serve(int status, string body)
        {
            var listener = new HttpListener();
            // GetLeftPart(Authority) keeps only scheme, host and port. The trailing slash lets the
            // prefix match every path under them.
            listener.Prefixes.Add(new Uri(Resources.DActionVersionInfoAPIUrl).GetLeftPart(UriPartial.Authority) + "/");
            listener.Start();
            Task.Run(async () =>
            {
                // Only the first request is handled; the task ends after it.
                var context = await listener.GetContextAsync();
                if (body == null)
                {
                    // Returning without closing the response leaves the client waiting, which the
                    // cancel test relies on.
                    return;
                }
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            });
            return listener;
        }

        [Fact]
        public async Task NewerVersionFromTheServiceIsReturnedAndKept()
        {
            // One above the app's own version, so the service reports an update.
            int newer = ApplicationInfoRepository.Version() + 1;
            using (Serve(200, "{\"version\":" + newer + ",\"detail\":\"Fixes<br>More fixes\",\"url\":\"http://localhost/download\"}"))
            {
                WebApiResponse response = await VersionInfoRepository.SharedInstance().GetVersionInfo(null, null);

                Assert.True(response.IsSuccess);
                var info = (VersionInfo)response.Data;
                Assert.True(info.version > ApplicationInfoRepository.Version());
                Assert.Equal("http://localhost/download", info.url);
                // The repository keeps the parsed result on its shared instance.
                Assert.Same(info, VersionInfoRepository.SharedInstance().VersionInfo);
            }
        }

        [Fact]
        public async Task InvalidBodyMissingServerAndCancelFailWithoutThrowing()
        {
            using (Serve(200, "{\"version\":0,\"detail\":\"\",\"url\":\"\"}"))
            {
                WebApiResponse invalid = await VersionInfoRepository.SharedInstance().GetVersionInfo(null, null);

                Assert.False(invalid.IsSuccess);
                // Status 200 is still reported, which shows the failure comes from the body and
                // not from the transport.
                Assert.Equal(200, invalid.StatusCode);
                Assert.Null(invalid.Data);
            }

            // The listener has been disposed by now, so the request has nothing to connect to and
            // must report an Exception instead of throwing.
            WebApiResponse noServer = await VersionInfoRepository.SharedInstance().GetVersionInfo(null, null);
            Assert.False(noServer.IsSuccess);
            Assert.NotNull(noServer.Exception);

            using (Serve(200, null))
            {
                Task<WebApiResponse> request = VersionInfoRepository.SharedInstance().GetVersionInfo(null, null);
                // Cancel is called on the shared instance while the request waits for an answer
                // that never comes.
                VersionInfoRepository.SharedInstance().Cancel();
                WebApiResponse canceled = await request;

                Assert.False(canceled.IsSuccess);
                // IsAssignableFrom also accepts subclasses such as TaskCanceledException.
                Assert.IsAssignableFrom<OperationCanceledException>(canceled.Exception);
            }
        }
    }
}
