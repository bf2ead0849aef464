/*
 * Fetches a version record as JSON over HTTP, checks it, and wraps the outcome in a result object
 * instead of letting errors escape. WebApi.GetVersionInfo calls GetResponse with a 10-second
 * timeout. GetResponse deserializes the body with DataContractJsonSerializer and keeps it only if
 * it is a VersionInfo that passes Validate. Status, success and any exception are recorded in a
 * WebApiResponse. Callers then read the packed version number and the detail text through the two
 * GetParsed methods.
 */
using QuaroTia.Properties;
using System;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;

namespace QuaroTia.Models.Connection
{
    [DataContract]
    class VersionInfo
    {
        [DataMember]
        public int version;

        [DataMember]
        public string detail;

        [DataMember]
        public string url;

        private static string NewlineString = "<br>";

        public string GetParsedVersion()
        {
            // version packs three parts as major*10000 + minor*100 + patch; e.g. 10203 gives major
            // 1, rest 203, minor 2, patch 3, so "1.2.3". Minor and patch only round-trip when each
            // is below 100.
            var major = (int)Math.Floor((double)version / 10000);
            int rest = version - major * 10000;
            var minor = (int)Math.Floor((double)rest / 100);
            var patch = rest - minor * 100;

            return major + "." + minor + "." + patch;
        }

        public string GetParsedDetail()
        {
            // Turns the "<br>" markers in the server text into platform line breaks; a null detail
            // gives null.
            return detail?.Replace(NewlineString, Environment.NewLine);
        }

        /// <summary>
        /// Accepts only a positive version, a non-null detail (an empty one passes) and a non-empty
        /// url; GetResponse drops any record that fails.
        /// </summary>
        public bool Validate()
        {
            if (version <= 0)
            {
                return false;
            }

            if (detail == null)
            {
                return false;
            }

            if (url == null || url.Length == 0)
            {
                return false;
            }

            return true;
        }
    }

    public class WebApiResponse
    {
        public bool IsSuccess;
        public int StatusCode;
        public Object Data;
        public Exception Exception;
    }

    public class WebApi
    {
        private const double ConnectionTimeout = 30.0;

        private static string VersionInfoURL = Resources.DActionVersionInfoAPIUrl;

        private static async Task<WebApiResponse> GetResponse(CancellationToken cancellationToken, string url, Type resType, double connectionTimeout = ConnectionTimeout)
        {
            var result = new WebApiResponse();

            using (HttpClient httpClient = new HttpClient()
            {
                Timeout = TimeSpan.FromSeconds(connectionTimeout)
            })
            {
                try
                {
                    var serializer = new DataContractJsonSerializer(resType);

                    using (HttpResponseMessage response = await httpClient.GetAsync(url, cancellationToken))
                    {
                        result.IsSuccess = response.IsSuccessStatusCode;
                        result.StatusCode = (int)response.StatusCode;

                        // A non-success status leaves Data and Exception null, so callers tell an
                        // HTTP failure from a thrown error by StatusCode.
                        if (response.IsSuccessStatusCode)
                        {
                            using (var stream = await response.Content.ReadAsStreamAsync())
                            {
                                // Only a VersionInfo that passes Validate is kept; anything else
                                // turns the response into a failure while StatusCode still holds
                                // the HTTP code.
                                var res = serializer.ReadObject(stream) as VersionInfo;
                                if (res?.Validate() == true)
                                {
                                    result.Data = res;
                                }
                                else
                                {
                                    result.Data = null;
                                    result.IsSuccess = false;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A timeout or a cancelled token surfaces as TaskCanceledException and lands
                    // here too, so cancellation is reported through Exception rather than thrown
                    // to the caller.
                    result.IsSuccess = false;
                    result.Exception = ex;
                }
            }

            return result;
        }

        public static async Task<WebApiResponse> GetVersionInfo(CancellationToken cancellationToken)
        {
            return await GetResponse(cancellationToken, VersionInfoURL, typeof(VersionInfo), 10);
        }
    }
}
