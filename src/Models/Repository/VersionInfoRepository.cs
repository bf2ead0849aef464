using System;
using System.Threading;
using System.Threading.Tasks;
using QuaroTia.Models.Connection;

namespace QuaroTia.Models.Repository
{
    /// <summary>
    /// Asks the update service for the newest version and keeps the last answer, which the
    /// version-up window shows.
    /// </summary>
    class VersionInfoRepository
    {
        private static VersionInfoRepository sharedInstance;

        private CancellationTokenSource cTokenSource;

        /// <summary>
        /// 最後に取得したバージョン情報
        /// </summary>
        public VersionInfo VersionInfo { get; private set; }

        public static VersionInfoRepository SharedInstance()
        {
            if (sharedInstance == null)
            {
                sharedInstance = new VersionInfoRepository();
            }
            return sharedInstance;
        }

        /// <summary>
        /// バージョン情報を取得する。onSuccess receives the version on a valid reply, onFailure the
        /// response of a failed, invalid or cancelled request; either may be null.
        /// </summary>
        public async Task<WebApiResponse> GetVersionInfo(Action<VersionInfo> onSuccess = null, Action<WebApiResponse> onFailure = null)
        {
            var tokenSource = new CancellationTokenSource();
            this.cTokenSource = tokenSource;
            WebApiResponse response = await WebApi.GetVersionInfo(tokenSource.Token);
            this.cTokenSource = null;

            if (response.IsSuccess)
            {
                this.VersionInfo = (VersionInfo)response.Data;
                onSuccess?.Invoke(this.VersionInfo);
            }
            else
            {
                onFailure?.Invoke(response);
            }
            return response;
        }

        /// <summary>
        /// 取得中のリクエストを中止する
        /// </summary>
        public void Cancel()
        {
            this.cTokenSource?.Cancel();
        }
    }
}
