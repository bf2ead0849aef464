/*
 * Signs a user in to YouTube through Google OAuth, uploads a video file with its title,
 * description, tags, category and privacy, and revokes or refreshes the stored grant. Tokens live
 * in a FileDataStore folder under the user's application data. The account name and two issue
 * times go to UserSettings. Together these decide whether Init, oAuth and the expiry checks wipe,
 * refresh or keep that folder. Sign-in, upload, revoke and refresh run as async void methods, so
 * callers learn their outcome through the OAuth, upload and revoke events of the base class rather
 * than through return values.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Http;
using Google.Apis.Oauth2.v2;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util.Store;
using Google.Apis.YouTube.v3;
using Google.Apis.YouTube.v3.Data;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace QuaroTia.Models.MediaInfo
{
    class YouTubeUpLoader : SNSUpLoader
    {
        /// <summary>
        /// Folder name under application data, taken from the assembly name when the type loads.
        /// </summary>
        private static string AppName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
        private static string YOUTUBE_CLIENT_ID = "YOUR_YOUTUBE_CLIENT_ID";
        private static string YOUTUBE_CLIENT_SECRET = "YOUR_YOUTUBE_CLIENT_SECRET";
        public static string GOOGLE_TOKEN_DIRECTORY = "Google.Apis.Auth";
        /// <summary>
        /// 60*60*24*28 = 2,419,200 seconds, added to the stored account issue time in
        /// IsYoutubeAccountExpired.
        /// </summary>
        private static int YOUTUBE_ACCOUNT_EXPIRE_IN_SECONDS = 60 * 60 * 24 * 28; //1ヶ月(28日)
        /// <summary>
        /// 86,400 seconds, added to the stored refresh issue time in IsYoutubeRefreshExpired.
        /// </summary>
        private static int YOUTUBE_REFRESH_EXPIRE_IN_SECONDS = 60 * 60 * 24 * 1; //1日

        public YouTubeUpLoader() : base() { }

        private static string GetCredentialPath()
        {
            // Resolves to ApplicationData, then AppName, then Google.Apis.Auth. The broker, the
            // state check and Delete all use this one folder, so they see the same files.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppName, GOOGLE_TOKEN_DIRECTORY);
        }

        private static async Task<UserCredential> GetCredential()
        {
            return await GetCredential(System.Threading.CancellationToken.None);
        }

        private static async Task<UserCredential> GetCredential(CancellationToken token)
        {
            // Loads the token stored under the key "user" from that folder, and signs in anew when
            // none is usable. The profile scope is requested so Userinfo.Get can read the account
            // name. Passing true makes FileDataStore treat the path as a full path.
            return await GoogleWebAuthorizationBroker.AuthorizeAsync(
                new Google.Apis.Auth.OAuth2.ClientSecrets
                {
                    ClientId = YOUTUBE_CLIENT_ID,
                    ClientSecret = YOUTUBE_CLIENT_SECRET
                },
                new[] {
                    YouTubeService.Scope.YoutubeUpload,
                    Oauth2Service.Scope.UserinfoProfile
                },
                "user",
                token,
                new FileDataStore(GetCredentialPath(), true),
                new AccessCodeReceiver());
        }

        public override void oAuth()
        {
            // Wipes stored tokens and settings when IsYoutubeAccountExpired returns false, so the
            // broker finds no token and runs a fresh sign-in. When it returns true, the stored
            // token is reused.
            if (!IsYoutubeAccountExpired())
            {
                Delete(GetCredentialPath());
            }
            // Returns at once; the outcome arrives later through OnOAuthCompleted.
            runOAuthYouTube();
        }

        private async void runOAuthYouTube()
        {
            OAuthEventArgs eventArgs = new OAuthEventArgs();
            try
            {
                var credential = await GetCredential();
                var oauthSerivce = new Oauth2Service(new BaseClientService.Initializer()
                {
                    HttpClientInitializer = credential,
                    ApplicationName = Assembly.GetExecutingAssembly().GetName().Name
                });

                //youtubeアカウント名取得
                var userInfo = await oauthSerivce.Userinfo.Get().ExecuteAsync();
                QuaroTia.Common.UserSettings.SetYoutubeAccountName(userInfo.Name);
                // Both issue times get the same token time, so the 28-day and 1-day windows start
                // together at sign-in.
                QuaroTia.Common.UserSettings.SetYoutubeAccountIssued(credential.Token.IssuedUtc);
                QuaroTia.Common.UserSettings.SetYoutubeRefreshIssued(credential.Token.IssuedUtc);
            }
            catch (Exception e)
            {
                // A failure from the broker, the profile call or the settings writes is reported
                // once with Succeeded false. The method then returns, so the success event below
                // is not raised as well.
                eventArgs.exception = e;
                eventArgs.Succeeded = false;
                OnOAuthCompleted(eventArgs);
                return;
            }
            eventArgs.Succeeded = true;
            OnOAuthCompleted(eventArgs);
        }

        public override bool upload(SNSUpLoader.UploadPrams parms, CancellationToken cToken)
        {
            // runUploadYouTube reads these fields after its awaits, so they must be set before it
            // starts.
            uploadParams = parms;
            filePath = parms.filePath;

            try
            {
                // runUploadYouTube is async void, so only exceptions raised before its first await
                // can reach this catch. Later results arrive through the ProgressChanged and
                // ResponseReceived handlers or its own catch, and this method returns true either
                // way.
                runUploadYouTube(cToken);
            }
            catch (AggregateException e)
            {
                UploadEventArgs args = new UploadEventArgs();
                args.exception = e;
                OnUploadFailed(args);
            }
            return true;
        }

        private async void runUploadYouTube(CancellationToken cToken)
        {
            try
            {
                var credential = await GetCredential(cToken);
                var youtubeService = new YouTubeService(new BaseClientService.Initializer()
                {
                    HttpClientInitializer = credential,
                    ApplicationName = Assembly.GetExecutingAssembly().GetName().Name
                });
                
                //動画のアップロードパラメータ
                var video = new Video();
                video.Snippet = new VideoSnippet();
                video.Snippet.Title = uploadParams.title;
                video.Snippet.Description = uploadParams.description;
                video.Snippet.Tags = uploadParams.tags;
                video.Snippet.CategoryId = uploadParams.categoryId; // See https://developers.google.com/youtube/v3/docs/videoCategories/list
                video.Status = new VideoStatus();
                // Starts as private, and only Public and Unlisted change it, so any other
                // PrivacyState value uploads as private.
                string privacy = "private";
                if (uploadParams.privacyState == SNSUpLoader.PrivacyState.Public)
                {
                    privacy = "public";
                }
                if (uploadParams.privacyState == SNSUpLoader.PrivacyState.Unlisted)
                {
                    privacy = "unlisted";
                }
                video.Status.PrivacyStatus = privacy;

                //動画をアップロードする
                using (fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    var videosInsertRequest = youtubeService.Videos.Insert(video, "snippet,status", fileStream, "video/*");
                    // Handlers are attached before UploadAsync starts, so no progress report or
                    // response is missed.
                    videosInsertRequest.ProgressChanged += videosInsertRequest_ProgressChanged;
                    videosInsertRequest.ResponseReceived += videosInsertRequest_ResponseReceived;

                    await videosInsertRequest.UploadAsync(cToken);
                }
            }
            catch (Exception t)
            {
                // Sign-in, file and cancellation errors end here; the listeners learn of them as a
                // failed upload.
                UploadEventArgs args = new UploadEventArgs();
                args.exception = t;
                OnUploadFailed(args);
            }
        }

        void videosInsertRequest_ProgressChanged(Google.Apis.Upload.IUploadProgress progress)
        {
            UploadEventArgs args = new UploadEventArgs();
            // Only Uploading and Failed are reported; other statuses are ignored, and a finished
            // upload is reported by ResponseReceived instead.
            switch (progress.Status)
            {
                case UploadStatus.Uploading:
                    Console.WriteLine("{0} bytes sent.", progress.BytesSent);
                    // BytesSent is the running total so far, not the size of the last chunk.
                    args.sentBytes = progress.BytesSent;
                    OnUploading(args);
                    break;

                case UploadStatus.Failed:
                    Console.WriteLine("An error prevented the upload from completing.\n{0}", progress.Exception);
                    args.exception = progress.Exception;
                    OnUploadFailed(args);
                    break;
            }
        }

        void videosInsertRequest_ResponseReceived(Video video)
        {
            Console.WriteLine("Video id '{0}' was successfully uploaded.", video.Id);
            OnUploadCompleted(new EventArgs());
        }

        public override void revokeToken()
        {
            revokeYoutubeToken();
        }

        private async void revokeYoutubeToken()
        {
            // Nothing is done and no event is raised when checkYoutubeOAuthState returns false.
            if (!checkYoutubeOAuthState())
            {
                return;
            }

            RevokeEventArgs eventArgs = new RevokeEventArgs();
            try
            {
                UserCredential credential = await GetCredential();
                // The token is refreshed before it is revoked, so the revoke call acts on a
                // current token. The account name is cleared only after both calls succeed, and
                // the stored issue times are left as they were.
                await credential.RefreshTokenAsync(System.Threading.CancellationToken.None);
                await credential.RevokeTokenAsync(System.Threading.CancellationToken.None);
                QuaroTia.Common.UserSettings.SetYoutubeAccountName(null);
            }
            catch (Exception e)
            {
                eventArgs.exception = e;
                eventArgs.Succeeded = false;
                OnRevokeCompleted(eventArgs);
                return;
            }
            eventArgs.Succeeded = true;
            OnRevokeCompleted(eventArgs);
        }

        public static bool YouTubeOAuthState()
        {
            try
            {
                // True when any file exists anywhere under the token folder. A missing folder
                // makes GetFiles throw, and the catch turns that into false.
                return Directory.GetFiles(GetCredentialPath(), "*", System.IO.SearchOption.AllDirectories).Count() != 0 ? true : false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsYoutubeAccountExpired()
        {
            // Returns true when checkYoutubeOAuthState returns false, and false when no issue time
            // was stored.
            if (!checkYoutubeOAuthState()) { return true; }
            
            var issuedUtc = QuaroTia.Common.UserSettings.GetYoutubeAccountIssued();
            if (issuedUtc == default(DateTime)) { return false; }//未認証

            var expireUtc = issuedUtc.AddSeconds(YOUTUBE_ACCOUNT_EXPIRE_IN_SECONDS);
            // True while the window is still open. For a token issued at time T, expireUtc is T
            // plus 2,419,200 seconds, so any UtcNow before that gives true and any later one gives
            // false.
            return expireUtc.CompareTo(DateTime.UtcNow) > 0 ? true : false;
        }

        public static bool IsYoutubeRefreshExpired()
        {
            if (!checkYoutubeOAuthState()) { return true; }

            var issuedUtc = QuaroTia.Common.UserSettings.GetYoutubeRefreshIssued();
            if (issuedUtc == default(DateTime)) { return false; } //未認証

            var expireUtc = issuedUtc.AddSeconds(YOUTUBE_REFRESH_EXPIRE_IN_SECONDS);
            // Same test over one day. For a token refreshed 10 hours ago, expireUtc is 14 hours
            // ahead, so the result is true; once 24 hours have passed it is false.
            return expireUtc.CompareTo(DateTime.UtcNow) > 0 ? true : false;
        }

        /// <summary>
        /// Only the first matching branch runs. A changed app version always wipes tokens, then the
        /// account check may wipe them, and the refresh check can start a refresh only if neither
        /// fired.
        /// </summary>
        public static void Init()
        {
            //アプリをアップデートした場合にはトークンをリセットする
            if (QuaroTia.Common.UserSettings.IsAppVersionChanged())
            {
                Delete(GetCredentialPath());
                return;
            }

            if (!IsYoutubeAccountExpired())
            {
                Delete(GetCredentialPath());
                return;
            }

            if (!IsYoutubeRefreshExpired())
            {
                // Refresh is async void, so Init returns before the refresh ends.
                Refresh(GetCredentialPath());
                return;
            }
        }

        public static async void Refresh(string targetDirectoryPath)
        {
            try
            {
                var credential = await GetCredential();
                var oauthSerivce = new Oauth2Service(new BaseClientService.Initializer()
                {
                    HttpClientInitializer = credential,
                    ApplicationName = Assembly.GetExecutingAssembly().GetName().Name
                });
                await credential.RefreshTokenAsync(System.Threading.CancellationToken.None);
                //youtubeアカウント名取得
                var userInfo = await oauthSerivce.Userinfo.Get().ExecuteAsync();
                QuaroTia.Common.UserSettings.SetYoutubeAccountName(userInfo.Name);
                // Only the refresh issue time is updated here, so the account window keeps
                // counting from the original sign-in.
                QuaroTia.Common.UserSettings.SetYoutubeRefreshIssued(credential.Token.IssuedUtc);
            }
            catch (Exception)
            {
                // Any failure in loading, refreshing or reading the profile wipes tokens and
                // settings, so the next sign-in starts fresh.
                Delete(GetCredentialPath());
            }
        }

        /// <summary>
        /// 認証・OAuth状態をクリアし、QuaroTiaの認証情報フォルダ以下をファイルに対して強制的に属性を通常に戻した後にフォルダ・ファイルを削除する
        /// </summary>
        /// <param name="targetDirectoryPath"></param>
        public static void Delete(string targetDirectoryPath)
        {
            try
            {
                //認証・OAuth状態をクリア
                QuaroTia.Common.UserSettings.SetYoutubeAccountName(null);
                // Settings are reset before the existence check, so they are cleared even when the
                // folder is already gone. new DateTime() equals default(DateTime), the value the
                // expiry checks treat as not stored.
                QuaroTia.Common.UserSettings.SetYoutubeAccountIssued(new DateTime());
                QuaroTia.Common.UserSettings.SetYoutubeRefreshIssued(new DateTime());

                if (!Directory.Exists(targetDirectoryPath)) { return; }

                string[] fileList = System.IO.Directory.GetFiles(targetDirectoryPath);
                foreach (string path in fileList)
                {
                    // File.Delete throws on read-only files, so attributes are reset to Normal
                    // first.
                    System.IO.File.SetAttributes(path, FileAttributes.Normal);
                    System.IO.File.Delete(path);
                }
                
                string[] directoryList = Directory.GetDirectories(targetDirectoryPath);
                foreach (string path in directoryList)
                {
                    // Each subfolder is emptied and removed by this same method, and its own catch
                    // swallows its errors. A subfolder left behind then makes the non-recursive
                    // Directory.Delete below throw into this catch.
                    Delete(path);
                }

                // Passing false requires the folder to be empty already, which the two loops above
                // ensure when they succeed.
                Directory.Delete(targetDirectoryPath, false);
            }
            catch (Exception)
            {
                //ファイル・フォルダの権限設定に失敗したらそもそもアップロードが出来ない
            }
        }
    }
}
