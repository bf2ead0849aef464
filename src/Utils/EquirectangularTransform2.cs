using QuaroTia.Player;

namespace QuaroTia.Utils
{
    /// <summary>
    /// 動画・静止画をエクイレクタングラー形式のMP4に変換する。The player's encoder does the work
    /// and reports to this class, which hands progress and completion to the caller's delegates.
    /// </summary>
    class EquirectangularTransform2 : DActionEncoderCallback
    {
        public delegate void OnProgressMethod(float progress);
        public delegate void OnCompleteMethod(bool success);

        public enum ErrorInfo
        {
            None,
            /// <summary>
            /// エンコーダが作れないサイズ(4K)
            /// </summary>
            InvalidType,
            /// <summary>
            /// 変換を開始できなかった
            /// </summary>
            StartFailed
        }

        private static EquirectangularTransform2 sharedInstance;

        private DActionEncoder encoder;
        private OnProgressMethod progressMethod;
        private OnCompleteMethod completeMethod;

        public static EquirectangularTransform2 SharedInstance()
        {
            if (sharedInstance == null)
            {
                sharedInstance = new EquirectangularTransform2();
            }
            return sharedInstance;
        }

        /// <summary>
        /// 変換を開始する。Progress (0..1) and the result arrive later through the delegates,
        /// on the encoder's thread.
        /// </summary>
        public bool ProcessFiles(object owner, string[] inFiles, string outFile, int gamma, float rotateAngle, int width, int height,
            OnProgressMethod progress, OnCompleteMethod complete, out ErrorInfo errorInfo)
        {
            errorInfo = ErrorInfo.None;
            DActionEncoder newEncoder = DActionPlayer.SharedInstance().CreateEquirectangularEncoder();

            // Anything wider than full HD needs the encoder's 4K support.
            if (width > 1920 && !newEncoder.Capability.canEncode4K)
            {
                errorInfo = ErrorInfo.InvalidType;
                return false;
            }

            this.encoder = newEncoder;
            this.progressMethod = progress;
            this.completeMethod = complete;
            if (!newEncoder.Start(inFiles, outFile, width, height, gamma, rotateAngle, this))
            {
                this.encoder = null;
                errorInfo = ErrorInfo.StartFailed;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 変換を中止する
        /// </summary>
        public void Cancel()
        {
            this.encoder?.Cancel();
        }

        public void DActionEncoderCallbackProgress(DActionEncoder encoder, float progress)
        {
            this.progressMethod?.Invoke(progress);
        }

        public void DActionEncoderCallbackResult(DActionEncoder encoder, bool success)
        {
            this.encoder = null;
            this.completeMethod?.Invoke(success);
        }
    }
}
