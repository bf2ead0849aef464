/*
 * Defines the shared shape of an SNS uploader. Subclasses implement sign-in, upload and token
 * revocation, and report the results by raising the five events through the protected On methods.
 * ingection reads filePath, so filePath must be set before calling it. Progress and failures
 * arrive as UploadEventArgs; sign-in and revocation results arrive as OAuthEventArgs and
 * RevokeEventArgs.
 */
using System;
using System.IO;
using System.Threading;
using QuaroTia.Utils;

namespace QuaroTia.Models.MediaInfo
{
    /// <summary>
    /// SNSへのアップロードの基底クラス
    /// </summary>
    abstract class SNSUpLoader
    {
        /// <summary>
        /// 公開範囲
        /// </summary>
        public enum PrivacyState
        {
            Public,
            Private,
            Unlisted,
            FriendOfFriend
        }

        /// <summary>
        /// 360度動画のステレオモード
        /// </summary>
        public enum StereoMode
        {
            Mono,
            TopBottom,
            LeftRight
        }

        /// <summary>
        /// アップロードパラメータ
        /// </summary>
        public class UploadPrams
        {
            public string filePath;
            public string title;
            public string description;
            public string categoryId;
            public string[] tags;
            public PrivacyState privacyState;
        }

        public string filePath;
        protected UploadPrams uploadParams;
        protected FileStream fileStream;

        /// <summary>
        /// These are declared as plain EventHandler, so handlers cast the EventArgs to
        /// OAuthEventArgs, RevokeEventArgs or UploadEventArgs to read the result. UploadCompleted
        /// receives plain EventArgs.
        /// </summary>
        public event EventHandler OAuthCompleted;
        public event EventHandler RevokeCompleted;
        public event EventHandler UploadCompleted;
        public event EventHandler Uploading;
        public event EventHandler UploadFailed;

        public abstract void oAuth();
        public abstract bool upload(UploadPrams parms, CancellationToken cToken);
        public abstract void revokeToken();

        /// <summary>
        /// YouTubeの認証トークンがあるか
        /// </summary>
        public static bool checkYoutubeOAuthState()
        {
            // Static, so the YouTube sign-in state can be checked without creating an uploader. It
            // forwards the call to YouTubeUpLoader.
            return YouTubeUpLoader.YouTubeOAuthState();
        }

        /// <summary>
        /// filePathの動画に360度動画のメタデータを加えてoutputPathに書き出す
        /// </summary>
        public bool ingection(StereoMode stereoMode, string outputPath)
        {
            var injection = new MovieTagInjection { filePath = this.filePath };
            // The cast maps members by numeric value, so this relies on
            // MovieTagInjection.StereoMode listing Mono, TopBottom and LeftRight in the same
            // order.
            return injection.Injection((MovieTagInjection.StereoMode)stereoMode, outputPath);
        }

        protected void OnOAuthCompleted(OAuthEventArgs e)
        {
            // The null-conditional call skips raising when there are no subscribers. Handlers run
            // on whichever thread the subclass raises from.
            OAuthCompleted?.Invoke(this, e);
        }

        protected void OnRevokeCompleted(RevokeEventArgs e)
        {
            RevokeCompleted?.Invoke(this, e);
        }

        protected void OnUploadCompleted(EventArgs e)
        {
            UploadCompleted?.Invoke(this, e);
        }

        protected void OnUploading(UploadEventArgs e)
        {
            Uploading?.Invoke(this, e);
        }

        protected void OnUploadFailed(UploadEventArgs e)
        {
            UploadFailed?.Invoke(this, e);
        }
    }

    class OAuthEventArgs : EventArgs
    {
        public bool Succeeded;
        public Exception exception;
    }

    class RevokeEventArgs : EventArgs
    {
        public bool Succeeded;
        public Exception exception;
    }

    class UploadEventArgs : EventArgs
    {
        public long sentBytes;
        public Exception exception;
    }
}
