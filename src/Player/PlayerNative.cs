/*
 * Declares the P/Invoke surface of the native player library: the callback delegate types it calls
 * back into, and the functions that create a player, drive playback, take screenshots, record the
 * screen and run the equirectangular encoder. Every import uses the Cdecl calling convention. The
 * other functions in the Player, Screenshot and Screen recording regions take the handle from
 * DActionPlayerCreate as their first argument. The encoder functions after DActionEncoderCreate
 * take the handle that it returns. Player callbacks are registered together through
 * DActionPlayerSetDelegate, and the encoder's callbacks are passed to DActionEncoderStart.
 */
using System;
using System.Runtime.InteropServices;

namespace QuaroTia.Player
{
    /// <summary>
    /// Entry points of the native player library. Every bool crosses as one byte (C bool) and
    /// every string as a UTF-16 pointer (const wchar_t*). Time values are in 100-nanosecond units.
    /// </summary>
    internal static class PlayerNative
    {
        /// <summary>
        /// The library is located by the normal DLL search when the first of these functions is
        /// called. If it cannot be loaded, that call throws DllNotFoundException.
        /// </summary>
        const string DllName = "DActionPlayer.dll";

        /// <summary>
        /// Values of the recordingStatus argument of DActionCallbackRecordingStatus. Encoding is
        /// reported when encoding starts; the other three are final.
        /// </summary>
        public enum RecordingStatus : uint
        {
            /// <summary>
            /// The base type is uint to match the uint the callback receives, so the argument can
            /// be cast directly; for example, (RecordingStatus)1 is Recorded.
            /// </summary>
            Encoding = 0,
            Recorded = 1,
            RecordingFailed = 2,
            Canceled = 3,
        }

#region "Callback"
        /// <summary>
        /// Each delegate type is marshalled to a native function pointer. The delegate instance
        /// given to native code must stay referenced from managed code for as long as the library
        /// may call it. Otherwise the garbage collector can collect it, and a later callback would
        /// jump into freed memory.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackNotifyStatus(int status, IntPtr userData);
        /// <summary>
        /// Dividing hnsTime by 10 000 gives milliseconds; for example, 25 000 000 becomes 2500 ms.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackProgress(long hnsTime, IntPtr userData);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackNotifyRate(float rate, IntPtr userData);
        /// <summary>
        /// The marshaller copies the native UTF-16 text into a new managed string for the call, so
        /// the string can be kept after the callback returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackNotifyFileChange([MarshalAs(UnmanagedType.LPWStr)] string filePath, long hnsSegmentOffset, IntPtr userData);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackContinuePlaylist(ulong param, IntPtr userData);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackNotifyError(uint errorCode, IntPtr userData);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackGetFileInfo([MarshalAs(UnmanagedType.LPWStr)] string filePath, uint unFileIndex, IntPtr userData);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackRecordingStatus(uint recordingStatus, [MarshalAs(UnmanagedType.LPWStr)] string outputFilePath, IntPtr userData);
        /// <summary>
        /// This delegate and DActionCallbackEncoderProgress have the same signature but are
        /// distinct delegate types, so an instance of one cannot be passed where the other is
        /// expected.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackRecordingEncoderProgress(float progress, IntPtr userData);
        /// <summary>
        /// With I1, success is read as a one-byte C bool. Without it, .NET would marshal a
        /// four-byte Win32 BOOL and misread the value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackScreenshotCompleted([MarshalAs(UnmanagedType.I1)] bool success, [MarshalAs(UnmanagedType.LPWStr)] string outputFilePath, IntPtr userData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackEncoderProgress(float progress, IntPtr userData);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DActionCallbackEncoderResult([MarshalAs(UnmanagedType.I1)] bool success, IntPtr userData);
#endregion

#region "Service"
        /// <summary>
        /// Returns 0 when the library is ready.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int DActionPlayerServiceStartup();
#endregion

#region "Player"
        /// <summary>
        /// The returned IntPtr is an opaque handle. Code here only passes it back to the other
        /// functions and never reads through it.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr DActionPlayerCreate();
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerDelete(IntPtr player);
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerShutdown(IntPtr player);

        /// <summary>
        /// The ten callbacks are matched to the native signature by position. Here continuePlaylist
        /// comes before notifyFileChange, which is not the order of the delegate declarations
        /// above, so the arguments must follow this list.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerSetDelegate(
            IntPtr player,
            DActionCallbackNotifyStatus notifyStatus,
            DActionCallbackProgress progress,
            DActionCallbackNotifyRate notifyRate,
            DActionCallbackContinuePlaylist continuePlaylist,
            DActionCallbackNotifyFileChange notifyFileChange,
            DActionCallbackNotifyError notifyError,
            DActionCallbackGetFileInfo getFileInfo,
            DActionCallbackRecordingStatus recordingStatus,
            DActionCallbackRecordingEncoderProgress recordingEncoderProgress,
            DActionCallbackScreenshotCompleted screenshotCompleted,
            IntPtr userData);

        /// <summary>
        /// Creates the player window as a child of parentWindow and returns its handle, or
        /// IntPtr.Zero on failure.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr DActionPlayerInitialize(IntPtr player, IntPtr parentWindow, int x, int y, int width, int height);

        /// <summary>
        /// Bit 0 is set when full-HD encoding is possible, bit 1 when 4K encoding is possible.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint DActionPlayerCheckEncodingCapability(IntPtr player);

        /// <summary>
        /// The return: MarshalAs(I1) attribute makes the result a one-byte bool, in the same way as
        /// the I1 parameters.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool DActionPlayerClearPlaylist(IntPtr player);
        /// <summary>
        /// Returns 0 when the playlist was set.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int DActionPlayerSetPlaylist(IntPtr player, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] filePaths, int count, [MarshalAs(UnmanagedType.I1)] bool play);
        /// <summary>
        /// param has the same ulong type as the value that DActionCallbackContinuePlaylist
        /// delivers.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerContinuePlaylist(IntPtr player, ulong param);
        /// <summary>
        /// Takes the same filePath and unFileIndex pair that DActionCallbackGetFileInfo delivers,
        /// together with that file's details. Each float array is passed as a pointer to its first
        /// element. speedCount must equal speeds.Length, because the library receives no other
        /// length for it. stitchParameters is passed without any count.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerSetFileInfo(
            IntPtr player,
            [MarshalAs(UnmanagedType.LPWStr)] string filePath,
            uint unFileIndex,
            ulong recDateEpoch,
            float[] speeds,
            uint speedCount,
            float rotateAngle,
            float[] stitchParameters,
            [MarshalAs(UnmanagedType.LPWStr)] string title);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerPlay(IntPtr player);
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerPause(IntPtr player);
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerStop(IntPtr player);
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerFastForward(IntPtr player);
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerRewind(IntPtr player);

        /// <summary>
        /// hnsPosition is in 100-nanosecond units, so a target of 1500 ms is passed as 15 000 000.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerSetPosition(IntPtr player, long hnsPosition);
        /// <summary>
        /// hnsPosition is counted from the start of the playlist, hnsPositionInFile from the start
        /// of the file at unFileIndex.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool DActionPlayerGetPosition(IntPtr player, out long hnsPosition, out uint unFileIndex, out long hnsPositionInFile);
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerEnableScrub(IntPtr player, [MarshalAs(UnmanagedType.I1)] bool scrub, [MarshalAs(UnmanagedType.I1)] bool finish, long hnsPosition);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerSetVisibility(IntPtr player, [MarshalAs(UnmanagedType.I1)] bool visible);
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerRepaint(IntPtr player);
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerResizeWindow(IntPtr player, int width, int height);
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerDragStart(IntPtr player, int x, int y);
        /// <summary>
        /// DragMove receives both the deltas dx and dy and the current point x and y. DragStart
        /// receives only the starting point.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerDragMove(IntPtr player, int dx, int dy, int x, int y);

        /// <summary>
        /// tableType crosses as a plain int, as does the type argument of the date-format and
        /// speed-format functions, so a typed value must be converted to int before the call.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerSetTableMode(IntPtr player, int tableType);
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerZoom(IntPtr player, int tableType, [MarshalAs(UnmanagedType.I1)] bool zoomIn);
        /// <summary>
        /// Each out parameter receives a one-byte C bool because of the I1 marshalling.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerGetZoomStatus(IntPtr player, [MarshalAs(UnmanagedType.I1)] out bool canZoomIn, [MarshalAs(UnmanagedType.I1)] out bool canZoomOut);
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerSetRotateAngle(IntPtr player, float angle);
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerGamma(IntPtr player, int gamma);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerUpdateRenderSettings(IntPtr player, [MarshalAs(UnmanagedType.I1)] bool drawTitle, [MarshalAs(UnmanagedType.I1)] bool drawSpeed, [MarshalAs(UnmanagedType.I1)] bool drawTime, [MarshalAs(UnmanagedType.LPWStr)] string title);
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerUpdateDisplayDateFormat(IntPtr player, int type);
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerUpdateDisplaySpeedFormat(IntPtr player, int type);
#endregion

#region "Screenshot"
        /// <summary>
        /// The caller passes the position, file index, title, recording date and speed directly
        /// instead of relying on SetFileInfo. The flag order here is drawTitle, drawTime,
        /// drawSpeed. The image outcome and its file path come later through
        /// DActionCallbackScreenshotCompleted.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool DActionPlayerTakeScreenshot(
            IntPtr player,
            long hnsPosition,
            uint unFileIndex,
            [MarshalAs(UnmanagedType.I1)] bool drawTitle,
            [MarshalAs(UnmanagedType.I1)] bool drawTime,
            [MarshalAs(UnmanagedType.I1)] bool drawSpeed,
            [MarshalAs(UnmanagedType.LPWStr)] string title,
            ulong recDateEpoch,
            float speed);
        /// <summary>
        /// Tells the library that the screenshot result has been handled.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerCallbackScreenshotCompletion(IntPtr player);
#endregion

#region "Screen recording"
        /// <summary>
        /// Returns 0 when capture started.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern long DActionPlayerScreenRecordingStartCapture(IntPtr player, long hnsPosition, [MarshalAs(UnmanagedType.I1)] bool drawTime, [MarshalAs(UnmanagedType.I1)] bool drawSpeed, [MarshalAs(UnmanagedType.I1)] bool drawTitle, uint width, uint height);
        /// <summary>
        /// Ends capture and starts encoding. Returns 0 when encoding started.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern long DActionPlayerScreenRecordingStartEncoding(IntPtr player);
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerScreenRecordingCancel(IntPtr player);
        /// <summary>
        /// Acknowledges a final recording status, so the library can start the next recording.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionPlayerScreenRecordingContinue(IntPtr player);
#endregion

#region "Equirectangular encoder"
        /// <summary>
        /// The encoder is created from a player handle and is released separately with
        /// DActionEncoderDelete.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr DActionEncoderCreate(IntPtr player);
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionEncoderDelete(IntPtr encoder);
        /// <summary>
        /// Returns false when the encoding could not start. Otherwise progress (0 to 1) and the
        /// result are reported through the callbacks, possibly on another thread.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool DActionEncoderStart(
            IntPtr encoder,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] inputFilePaths,
            int count,
            [MarshalAs(UnmanagedType.LPWStr)] string outputFilePath,
            int width,
            int height,
            int gamma,
            float rotateAngle,
            DActionCallbackEncoderProgress progress,
            DActionCallbackEncoderResult result,
            IntPtr userData);
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DActionEncoderCancel(IntPtr encoder);
#endregion
    }
}
