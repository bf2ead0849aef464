using System;

namespace QuaroTia.Player
{
    /// <summary>
    /// Encodes into an equirectangular MP4 with the renderer of the native player.
    /// </summary>
    public class DActionEqrectEncoder : DActionEncoder
    {
        IntPtr _playerPtr = IntPtr.Zero;
        IntPtr _encoderPtr = IntPtr.Zero;
        /// <summary>
        /// The native encoder uses the player's renderer, so the player is held here to keep it
        /// (and the native player its finalizer deletes) alive as long as the encoder.
        /// </summary>
        DActionPlayer _player;
        DActionEncoderCallback _callback;

        /// <summary>
        /// Held in fields so the garbage collector cannot reclaim them while native code still
        /// holds pointers to them.
        /// </summary>
        PlayerNative.DActionCallbackEncoderProgress _callbackProgress = null;
        PlayerNative.DActionCallbackEncoderResult _callbackResult = null;

        public DActionEqrectEncoder(IntPtr playerPtr, DActionPlayer player)
        {
            _playerPtr = playerPtr;
            _player = player;
            _encoderPtr = PlayerNative.DActionEncoderCreate(playerPtr);
            _callbackProgress = ProgressCallback;
            _callbackResult = ResultCallback;
        }

        ~DActionEqrectEncoder()
        {
            if (_encoderPtr != IntPtr.Zero)
            {
                PlayerNative.DActionEncoderDelete(_encoderPtr);
            }
        }

        /// <summary>
        /// Bit 0 reports full-HD encoding support and bit 1 reports 4K.
        /// </summary>
        public override EncoderCapability Capability
        {
            get
            {
                EncoderCapability capability;
                uint flags = PlayerNative.DActionPlayerCheckEncodingCapability(_playerPtr);
                capability.canEncodeFHD = ((flags & 1u) != 0);
                capability.canEncode4K = ((flags & 2u) != 0);
                return capability;
            }
        }

        public override bool Start(string[] inputFilePaths, string outputFilePath, int width, int height, int gamma, float rotateAngle, DActionEncoderCallback callback)
        {
            if (_encoderPtr == IntPtr.Zero)
            {
                return false;
            }
            _callback = callback;
            return PlayerNative.DActionEncoderStart(_encoderPtr, inputFilePaths, inputFilePaths.Length, outputFilePath, width, height, gamma, rotateAngle, _callbackProgress, _callbackResult, IntPtr.Zero);
        }

        public override void Cancel()
        {
            if (_encoderPtr != IntPtr.Zero)
            {
                PlayerNative.DActionEncoderCancel(_encoderPtr);
            }
        }

        /// <summary>
        /// These run on the native encoder thread and are passed on as they are; the callback
        /// marshals to the UI itself.
        /// </summary>
        void ProgressCallback(float progress, IntPtr userData)
        {
            _callback?.DActionEncoderCallbackProgress(this, progress);
        }

        void ResultCallback(bool success, IntPtr userData)
        {
            _callback?.DActionEncoderCallbackResult(this, success);
        }
    }
}
