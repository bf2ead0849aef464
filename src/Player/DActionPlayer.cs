/*
 * Declares the abstract player API and holds the one player object the program shares.
 * SharedInstance() creates a DActionPlayerImpl on its first call and returns that same object
 * afterwards, so all callers share one playback state, one playlist source and one native window
 * host. Views learn of state changes through PropertyChanged, which subclasses raise through
 * NotifyPropertyChanged. The nested interfaces let another object supply playlist entries and
 * decide what happens at the end of a playlist. CreateEquirectangularEncoder supplies the
 * DActionEncoder that EquirectangularTransform2 drives.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using QuaroTia.Models.DataBase;

namespace QuaroTia.Player
{
    public abstract class DActionPlayer : INotifyPropertyChanged
    {
        /// <summary>
        /// The program has one player. It is created on first use and kept for the lifetime of the
        /// process.
        /// </summary>
        static DActionPlayer _sharedInstance = null;

        /// <summary>
        /// The first call stores a new DActionPlayerImpl in _sharedInstance, and every later call
        /// returns it without creating another. The return type is the abstract class, so callers
        /// see only the members declared here.
        /// </summary>
        public static DActionPlayer SharedInstance()
        {
            if (_sharedInstance == null)
            {
                _sharedInstance = new DActionPlayerImpl();
            }
            return _sharedInstance;
        }

        /// <summary>
        /// Hosts the native player window. The implementation creates it in initialize(), and the
        /// view puts it into its host element.
        /// </summary>
        public ClassWin32 _classWin32;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Subclasses call this after changing a property so that bound views read it again. With
        /// no subscribers, the null-conditional call does nothing. The name must match the property
        /// name for a binding to react.
        /// </summary>
        protected void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

#region "Nested types"
        public interface PlaybackDelegate
        {
            /// <summary>
            /// Asked at the end of the playlist. Returning false means the delegate has taken over
            /// (for example it opened the next file), so the player does not complete the playback.
            /// </summary>
            bool ShouldCompleteThePlayback();
        }

        public interface PlaylistSource
        {
            string[] GetPlaylistFilepaths(DActionPlayer player);
            /// <summary>
            /// Returns null when the index is past the end of the playlist.
            /// </summary>
            FileData GetFileDataAtIndex(int index);
            string DisplayTitleAtIndex(int index);
        }

        public enum ScreenRecordingStatus
        {
            NoOperation,
            InProgressRecording,
            InProgressEncoding,
            Succeeded,
            Failed,
            Canceled,
        }

        public enum ScreenshotStatus
        {
            NoOperation,
            InProgress,
            Succeeded,
            Failed,
        }

        /// <summary>
        /// With NoError fixed at 0, the later members take the next values, so InternalError is 1
        /// and InProcessRecording is 2.
        /// </summary>
        public enum OpenResultCode
        {
            NoError = 0,
            InternalError,
            InProcessRecording,
        }

        public enum EncoderNotice
        {
            IncapableEncode4K,
        }

        /// <summary>
        /// The callback handed to startRecording lets the player pass an EncoderNotice, such as
        /// IncapableEncode4K, back to the caller.
        /// </summary>
        public delegate void ShowNotificationCallback(EncoderNotice notice);
#endregion

#region "Property"
        public abstract IntPtr glWindowHandle { get; }
        public abstract IntPtr playerHandle { get; }

        /// <summary>
        /// These two are set-only. Callers hand the objects to the player but cannot read them back
        /// through this type.
        /// </summary>
        public abstract PlaylistSource dataSource { set; }
        public abstract PlaybackDelegate playbackDelegate { set; }

        public abstract PlayerStatus playerStatus { get; protected set; }
        public abstract string currentFilePath { get; set; }
        public abstract FileType currentFileType { get; }
        public abstract float currentPlaySpeed { get; protected set; }
        public abstract bool isPlaying { get; }
        /// <summary>
        /// Milliseconds from the start of the playlist.
        /// </summary>
        public abstract long currentPosition { get; protected set; }
        /// <summary>
        /// Milliseconds from the start of the file being played.
        /// </summary>
        public abstract long currentPositionInSegment { get; }
        public abstract float rotateAngle { get; protected set; }
        public abstract float panoramaAngle { get; }
        public abstract MappingTableType tableType { get; set; }
        public abstract bool canZoomIn { get; protected set; }
        public abstract bool canZoomOut { get; protected set; }
        public abstract int wheelEvent { get; protected set; }

        public abstract ScreenRecordingStatus screenRecordingStatus { get; protected set; }
        public abstract string screenRecordingFilePath { get; }
        public abstract ScreenshotStatus screenshotStatus { get; protected set; }
        public abstract string screenshotFilePath { get; }
        public abstract float encodingProgress { get; protected set; }
        public abstract uint error { get; protected set; }

        public abstract bool timeLabelEnabled { get; }
        public abstract bool speedLabelEnabled { get; }
        public abstract bool titleLabelEnabled { get; }
#endregion

#region "Method"
        public abstract bool initialize(Window parentWindow, Decorator targetElement, Int32Rect glWindowRect);
        public abstract void finalize();
        public abstract OpenResultCode setFile(string filePath, FileType fileType, bool playWhenOpened);
        public abstract void RepaintDelay(int millisecondsDelay);
        public abstract void setGLWindowRect(Int32Rect glWindowRect);

        public abstract void zoomIn();
        public abstract void zoomOut();
        public abstract void setRotateAngle(float angle);
        public abstract void toggleRotate();
        public abstract void setGamma(int gamma);

        public abstract void changeSpeedForward();
        public abstract void changeSpeedReverse();
        public abstract void play();
        public abstract void pause();
        public abstract void reset();
        public abstract void clearPlayList();
        public abstract void setVisibility(bool visible);
        /// <summary>
        /// msTime uses the same milliseconds as currentPosition. The native calls in PlayerNative
        /// count in 100-nanosecond units, where 1 ms is 10 000 units, so a seek to 1500 ms
        /// corresponds to 15 000 000 native units.
        /// </summary>
        public abstract void seek(long msTime);
        public abstract void seekEnd();
        public abstract void setScrub(bool bScrub);

        /// <summary>
        /// The three flags and the title have the same order as the parameters of
        /// PlayerNative.DActionPlayerUpdateRenderSettings.
        /// </summary>
        public abstract void updateRenderSettings(bool drawTitle, bool drawSpeed, bool drawTime, string title);
        public abstract void UpdateDisplayDateFormatSettings(DisplayDateFormatType type);
        public abstract void UpdateDisplaySpeedFormatSettings(DisplaySpeedFormatType type);
        public abstract void restoreRenderSettings();

        /// <summary>
        /// The flag order here is title, time, speed, while updateRenderSettings uses title, speed,
        /// time, so positional arguments must not be copied across unchanged.
        /// </summary>
        public abstract bool takeScreenshot(bool drawTitle, bool drawTime, bool drawSpeed);
        public abstract bool startRecording(ShowNotificationCallback callback);
        public abstract void stopRecording();
        public abstract void cancelRecording();

        /// <summary>
        /// EquirectangularTransform2 calls this for each conversion. It checks
        /// Capability.canEncode4K on the result before it starts any width above 1920.
        /// </summary>
        public abstract DActionEncoder CreateEquirectangularEncoder();
#endregion
    }
}
