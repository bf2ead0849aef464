/*
 * Wraps one native player handle, created in the constructor, and exposes playback, zoom,
 * rotation, screenshots and screen recording as properties that raise change notifications.
 * initialize must run before anything else: it registers the callback delegates with the native
 * player, creates the child GL window inside the parent window, hosts that window in the target
 * element, and hooks its window messages for dragging, resizing and wheel zoom. Most native
 * callbacks queue their work on the target element's dispatcher before touching state. setFile
 * loads the playlist from the data source, and the native side later asks for per-file metadata
 * through GetFileInfoCallback. finalize shuts the native player down and clears the handle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using QuaroTia.Common;
using QuaroTia.Models.DataBase;

namespace QuaroTia.Player
{
    public partial class DActionPlayerImpl : DActionPlayer
    {
        /// <summary>
        /// Set only at the end of a successful initialize, so a second initialize call returns
        /// false. A failed attempt leaves it false.
        /// </summary>
        bool _initialized = false;

        /// <summary>
        /// Native player handle. It is created in the constructor and set back to zero by finalize.
        /// Most methods pass it to the native side without checking it first.
        /// </summary>
        IntPtr _playerPtr = IntPtr.Zero;
        IntPtr _parentWindowHandle = IntPtr.Zero;
        /// <summary>
        /// Child window created by the native initialize call. It is the area used for drag, zoom
        /// and cursor hit tests.
        /// </summary>
        IntPtr _glWindowHandle = IntPtr.Zero;
        /// <summary>
        /// Its Dispatcher is where callbacks queue their state changes. It stays null until
        /// initialize succeeds, so callbacks that use it depend on initialize having run.
        /// </summary>
        DispatcherObject _targetElement;

        PlayerStatus _playerStatus = PlayerStatus.Closed;
        /// <summary>
        /// These delegates are handed to native code in initialize. Keeping them in fields stops
        /// the garbage collector from reclaiming them while the native player can still call them.
        /// </summary>
        PlayerNative.DActionCallbackNotifyStatus _callbackNotifyStatus = null;
        PlayerNative.DActionCallbackProgress _callbackProgress = null;
        PlayerNative.DActionCallbackNotifyRate _callbackNotifyRate = null;
        PlayerNative.DActionCallbackNotifyFileChange _callbackNotifyFileChange = null;
        PlayerNative.DActionCallbackContinuePlaylist _callbackContinuePlaylist = null;
        PlayerNative.DActionCallbackNotifyError _callbackNotifyError = null;
        PlayerNative.DActionCallbackGetFileInfo _callbackGetFileInfo = null;
        PlayerNative.DActionCallbackRecordingStatus _callbackRecordingStatus = null;
        PlayerNative.DActionCallbackRecordingEncoderProgress _callbackRecordingEncoderProgress = null;
        PlayerNative.DActionCallbackScreenshotCompleted _callbackScreenshotCompleted = null;

        /// <summary>
        /// Last pointer position of the current drag, in window client coordinates. OnMouseMove
        /// uses it to compute deltas.
        /// </summary>
        int _mousePosX = 0;
        int _mousePosY = 0;
        /// <summary>
        /// True between a left-button press and its release or a mouse leave. Move messages are
        /// ignored while it is false.
        /// </summary>
        bool _mouseDown = false;
        /// <summary>
        /// Start of the current file within the playlist timeline, in milliseconds.
        /// NotifyFileChangeCallback sets it from a 100-ns value.
        /// </summary>
        long _msSegmentOffset = 0;
        /// <summary>
        /// Filled in by initialize from the native capability flags. startRecording reads
        /// canEncode4K from it.
        /// </summary>
        EncoderCapability _encoderCapability;

#region "Override property"
        public override IntPtr glWindowHandle
        {
            get { return _glWindowHandle; }
        }
        public override IntPtr playerHandle
        {
            get { return _playerPtr; }
        }

        /// <summary>
        /// The native player is created immediately. initialize later fails if this returned a zero
        /// handle.
        /// </summary>
        public DActionPlayerImpl():
            base()
        {
            _playerPtr = PlayerNative.DActionPlayerCreate();
        }
        /// <summary>
        /// Deletes the native player only when the handle is still non-zero. After finalize has
        /// cleared the handle, this delete is skipped.
        /// </summary>
        ~DActionPlayerImpl()
        {
            if (_playerPtr != IntPtr.Zero)
            {
                PlayerNative.DActionPlayerDelete(_playerPtr);
            }
        }


        PlaylistSource _dataSource;
        PlaybackDelegate _playbackDelegate;

        /// <summary>
        /// Must be set before setFile, the render-settings methods, screenshots, recording or
        /// panoramaAngle are used, because they read file data from it.
        /// </summary>
        public override PlaylistSource dataSource
        {
            set { _dataSource = value; }
        }
        public override PlaybackDelegate playbackDelegate
        {
            set { _playbackDelegate = value; }
        }

        public override PlayerStatus playerStatus
        {
            get { return _playerStatus; }
            protected set
            {
                _playerStatus = value;
                NotifyPropertyChanged("playerStatus");
            }
        }

        string _currentFilePath;
        public override string currentFilePath
        {
            get { return _currentFilePath; }
            set
            {
                _currentFilePath = value;
                NotifyPropertyChanged("currentFilePath");
            }
        }

        FileType _currentFileType = FileType.Unknown;
        public override FileType currentFileType
        {
            get { return _currentFileType; }
        }

        float _currentPlaySpeed = 1.0f;
        public override float currentPlaySpeed
        {
            get { return _currentPlaySpeed; }
            protected set
            {
                _currentPlaySpeed = value;
                NotifyPropertyChanged("currentPlaySpeed");
            }
        }

        /// <summary>
        /// Derived from playerStatus and has no setter, so status and rate updates raise the
        /// "isPlaying" notification themselves.
        /// </summary>
        public override bool isPlaying
        {
            get { return _playerStatus == PlayerStatus.Started; }
        }

        long _msCurrentPosition;
        public override long currentPosition
        {
            get { return _msCurrentPosition; }
            protected set
            {
                _msCurrentPosition = value;
                NotifyPropertyChanged("currentPosition");
            }
        }

        /// <summary>
        /// Position inside the current file. For example, a playlist position of 95,000 ms with a
        /// segment offset of 60,000 ms gives 35,000 ms.
        /// </summary>
        public override long currentPositionInSegment
        {
            get { return _msCurrentPosition - _msSegmentOffset; }
        }

        float _rotateAngle = 0.0f;
        public override float rotateAngle
        {
            get { return _rotateAngle; }
            protected set
            {
                _rotateAngle = value;
                NotifyPropertyChanged("rotateAngle");
            }
        }

        /// <summary>
        /// Computed on every read from rotateAngle and the first file's rotation. setRotateAngle
        /// raises its change notification.
        /// </summary>
        public override float panoramaAngle
        {
            get { return getPanoramaAngle(); }
        }

        MappingTableType _tableType = MappingTableType.Original;
        public override MappingTableType tableType
        {
            get { return _tableType; }
            // Only a changed value is sent to the native player. The zoom flags are then read back
            // from the native player.
            set
            {
                if (_tableType != value)
                {
                    _tableType = value;
                    PlayerNative.DActionPlayerSetTableMode(_playerPtr, (int)_tableType);
                    NotifyPropertyChanged("tableType");
                    UpdateZoomStatus();
                }
            }
        }

        bool _canZoomIn = false;
        public override bool canZoomIn
        {
            get { return _canZoomIn; }
            protected set
            {
                _canZoomIn = value;
                NotifyPropertyChanged("canZoomIn");
            }
        }

        bool _canZoomOut = false;
        public override bool canZoomOut
        {
            get { return _canZoomOut; }
            protected set
            {
                _canZoomOut = value;
                NotifyPropertyChanged("canZoomOut");
            }
        }

        int _wheelEvent = 0;
        /// <summary>
        /// Static, so it is shared by all instances. When true, wheel input outside the GL window
        /// is published through wheelEvent.
        /// </summary>
        static bool _raiseWheelEvent = true;
        public override int wheelEvent
        {
            get { return _wheelEvent; }
            // The setter raises a notification even when the value does not change, so repeated
            // wheel ticks in the same direction are each reported.
            protected set
            {
                _wheelEvent = value;
                NotifyPropertyChanged("Player.WheelEvent");
            }
        }

        /// <summary>
        /// Last seek target in 100-ns units. setScrub also refreshes it from the live position and
        /// passes it to the native scrub call.
        /// </summary>
        long _hnsSeekPosition = 0;

        ScreenRecordingStatus _screenRecordingStatus = ScreenRecordingStatus.NoOperation;
        public override DActionPlayer.ScreenRecordingStatus screenRecordingStatus
        {
            get
            {
                return _screenRecordingStatus;
            }
            // Raises both "isRecording" and the prefixed name, so listeners bound to either one
            // see every status change.
            protected set
            {
                _screenRecordingStatus = value;
                NotifyPropertyChanged("isRecording");
                NotifyPropertyChanged("Player.ScreenRecordingStatus");
            }
        }

        string _screenRecordingFilePath;
        public override string screenRecordingFilePath
        {
            get { return _screenRecordingFilePath; }
        }

        /// <summary>
        /// True while capturing or encoding. Speed changes, reset, seek and setFile do nothing or
        /// refuse while it is true.
        /// </summary>
        private bool isScreenRecordingInProgress
        {
            get { return _screenRecordingStatus == ScreenRecordingStatus.InProgressRecording || _screenRecordingStatus == ScreenRecordingStatus.InProgressEncoding; }
        }




        ScreenshotStatus _screenshotStatus = ScreenshotStatus.NoOperation;
        public override ScreenshotStatus screenshotStatus
        {
            get { return _screenshotStatus; }
            protected set
            {
                _screenshotStatus = value;
                NotifyPropertyChanged("Player.ScreenshotStatus");
            }
        }

        string _screenshotFilePath;
        public override string screenshotFilePath
        {
            get { return _screenshotFilePath; }
        }

        float _encodingProgress;

        public override float encodingProgress
        {
            get { return _encodingProgress; }
            protected set
            {
                _encodingProgress = value;
                NotifyPropertyChanged("Player.EncodingProgress");
            }
        }

        uint _playerError;
        public override uint error
        {
            get { return _playerError; }
            protected set
            {
                _playerError = value;
                NotifyPropertyChanged("error");
            }
        }

        public override bool timeLabelEnabled
        {
            get { return _timeLabelEnabled; }
        }
        public override bool speedLabelEnabled
        {
            get { return _speedLabelEnabled; }
        }
        public override bool titleLabelEnabled
        {
            get { return _titleLabelEnabled; }
        }

#endregion

#region "Override method"
        /// <summary>
        /// Zooms within the current mapping table mode, then reads the new zoom-in and zoom-out
        /// limits back from the native player.
        /// </summary>
        public override void zoomIn()
        {
            PlayerNative.DActionPlayerZoom(_playerPtr, (int)_tableType, true);
            UpdateZoomStatus();
        }
        public override void zoomOut()
        {
            PlayerNative.DActionPlayerZoom(_playerPtr, (int)_tableType, false);
            UpdateZoomStatus();
        }
        /// <summary>
        /// The angle goes to the native player first, then to the property. panoramaAngle is
        /// notified too because it depends on rotateAngle.
        /// </summary>
        public override void setRotateAngle(float angle)
        {
            PlayerNative.DActionPlayerSetRotateAngle(_playerPtr, angle);
            rotateAngle = angle;
            NotifyPropertyChanged("panoramaAngle");
        }
        /// <summary>
        /// Steps the rotation by a quarter turn and wraps at 360. For example, 270 becomes 360 %
        /// 360 = 0.
        /// </summary>
        public override void toggleRotate()
        {
            setRotateAngle((rotateAngle + 90.0f) % 360.0f);
        }

        /// <summary>
        /// Adds the rotation stored for the file at index 0 to the user rotation, wrapping at 360.
        /// For example, a user angle of 270 and a file angle of 180 give 450 % 360 = 90. Without
        /// file data, only the user angle is returned.
        /// </summary>
        private float getPanoramaAngle()
        {
            FileData fileData = _dataSource.GetFileDataAtIndex(0);

            if (fileData == null)
            {
                return rotateAngle;
            }

            return (rotateAngle + ((RotateType)fileData.RotateType).ToAngle()) % 360.0f;
        }

        public override void setGamma(int gamma)
        {
            PlayerNative.DActionPlayerGamma(_playerPtr, gamma);
        }

        /// <summary>
        /// Ignored while a screen recording is capturing or encoding. The resulting rate comes back
        /// through NotifyRateCallback.
        /// </summary>
        public override void changeSpeedForward()
        {
            if (isScreenRecordingInProgress)
            {
                return;
            }
            PlayerNative.DActionPlayerFastForward(_playerPtr);
        }
        public override void changeSpeedReverse()
        {
            if (isScreenRecordingInProgress)
            {
                return;
            }
            PlayerNative.DActionPlayerRewind(_playerPtr);
        }

        public override void play()
        {
            PlayerNative.DActionPlayerPlay(_playerPtr);
        }
        public override void pause()
        {
            PlayerNative.DActionPlayerPause(_playerPtr);
        }

        /// <summary>
        /// Each tick advances currentPosition by 100 ms.
        /// </summary>
        private void MTimer_Tick(object sender, EventArgs e)
        {
            currentPosition += 100;
        }

        /// <summary>
        /// Stops native playback and puts speed and position back to 1.0 and 0. The zoom flags are
        /// then refreshed. Nothing happens while recording.
        /// </summary>
        public override void reset()
        {
            if (isScreenRecordingInProgress)
            {
                return;
            }
            PlayerNative.DActionPlayerStop(_playerPtr);
            currentPlaySpeed = 1.0f;
            currentPosition = 0;
            UpdateZoomStatus();
        }
        public override void clearPlayList()
        {
            PlayerNative.DActionPlayerClearPlaylist(_playerPtr);
        }
        public override void setVisibility(bool visible)
        {
            PlayerNative.DActionPlayerSetVisibility(_playerPtr, visible);
        }
        /// <summary>
        /// Converts milliseconds to 100-ns units. For example, 1,500 ms becomes 15,000,000. The
        /// target is remembered for setScrub.
        /// </summary>
        public override void seek(long msTime)
        {
            if (isScreenRecordingInProgress)
            {
                return;
            }
            long hnsPosition = msTime * 10000;
            PlayerNative.DActionPlayerSetPosition(_playerPtr, hnsPosition);
            _hnsSeekPosition = hnsPosition;
        }
        public override void seekEnd()
        {
            //empty
        }
        /// <summary>
        /// Turning scrub on takes the live native position as the starting point, and the old value
        /// is kept if that query fails. Turning it off passes finish = true with the last stored
        /// position, which seek calls made during the scrub will have updated.
        /// </summary>
        public override void setScrub(bool bScrub)
        {
            bool bFinish = false;

            if (bScrub == false)
            {
                bFinish = true;
            } else
            {
                long dummy;
                uint unFileIndex;
                long currentPlayPosition;
                if (PlayerNative.DActionPlayerGetPosition(_playerPtr, out currentPlayPosition, out unFileIndex, out dummy))
                {
                    _hnsSeekPosition = currentPlayPosition;
                }
            }

            PlayerNative.DActionPlayerEnableScrub(_playerPtr, bScrub, bFinish, _hnsSeekPosition);
        }

        bool _timeLabelEnabled = true;
        bool _speedLabelEnabled = true;
        bool _titleLabelEnabled = true;
        /// <summary>
        /// Stores the three label flags, then sends them to the native player. The speed label is
        /// only drawn when the file at index 0 is a movie, so that file's data must exist.
        /// </summary>
        public override void updateRenderSettings(bool drawTitle, bool drawSpeed, bool drawTime, string title)
        {
            _titleLabelEnabled = drawTitle;
            _speedLabelEnabled = drawSpeed;
            _timeLabelEnabled = drawTime;

            FileData fileData = _dataSource.GetFileDataAtIndex(0);
            PlayerNative.DActionPlayerUpdateRenderSettings(_playerPtr, drawTitle, (drawSpeed && fileData.FileType == (byte)FileType.Movie), drawTime, title);
        }

        public override void UpdateDisplayDateFormatSettings(DisplayDateFormatType type)
        {
            PlayerNative.DActionPlayerUpdateDisplayDateFormat(_playerPtr, (int)type);
        }

        public override void UpdateDisplaySpeedFormatSettings(DisplaySpeedFormatType type)
        {
            PlayerNative.DActionPlayerUpdateDisplaySpeedFormat(_playerPtr, (int)type);
        }

        /// <summary>
        /// Sends the stored label flags again with a null title. The speed label is still limited
        /// to movie files.
        /// </summary>
        public override void restoreRenderSettings()
        {
            FileData fileData = _dataSource.GetFileDataAtIndex(0);
            PlayerNative.DActionPlayerUpdateRenderSettings(_playerPtr, _titleLabelEnabled, (_speedLabelEnabled && fileData.FileType == (byte)FileType.Movie), _timeLabelEnabled, null);
        }

        //Process screenshot
        public override bool takeScreenshot(bool drawTitle, bool drawTime, bool drawSpeed)
        {
            // Only one screenshot may run at a time. The status returns to NoOperation in
            // ScreenshotCompletedCallback, or below when the native call refuses the request, so
            // a second request before completion returns false.
            if (screenshotStatus != ScreenshotStatus.NoOperation)
            {
                return false;
            }
            screenshotStatus = ScreenshotStatus.InProgress;
            
            // The position within the file and the file index pick the title, the metadata and the
            // frame that is captured.
            long hnsPosition;
            long hnsPositionInFile;
            uint unFileIndex;
            PlayerNative.DActionPlayerGetPosition(_playerPtr, out hnsPosition, out unFileIndex, out hnsPositionInFile);

            string displayTitle = _dataSource.DisplayTitleAtIndex((int)unFileIndex);
            FileData fileData = _dataSource.GetFileDataAtIndex((int)unFileIndex);

            //Carry on the speed while taking snapshot
            float speed = -1;
            // The recording date becomes whole seconds since the Unix epoch, and the fraction is
            // dropped, so 90.7 seconds gives 90. RecDate must have a value.
            DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var epochDiff = (fileData.RecDate.Value - epochStart).TotalSeconds;
            ulong epoch = (ulong)epochDiff;
            // The speed is looked up by whole seconds of the position in the file. For example,
            // 25,000,000 gives index 2. An index equal to the count uses the last entry, and a
            // missing speed or an index past the end gives -1.
            if(fileData.Locations!=null && fileData.Locations.Count > 0)
            {
                var locations = fileData.Locations;
                var seconds = (int)(hnsPositionInFile / 10000000);
                if (seconds < locations.Count) speed = (locations[seconds].Speed == null ? -1 : (float)locations[seconds].Speed);
                else if (seconds == locations.Count) speed = locations[locations.Count - 1].Speed == null ? -1 : (float)locations[locations.Count - 1].Speed;
                else speed = -1;
            }

            // The label flags passed here are the stored ones set by updateRenderSettings. The
            // speed label is again limited to movies.
            bool result = PlayerNative.DActionPlayerTakeScreenshot(_playerPtr, hnsPositionInFile, unFileIndex, _titleLabelEnabled, _timeLabelEnabled, (_speedLabelEnabled && fileData.FileType == (byte)FileType.Movie), displayTitle, epoch, speed);
            if (!result)
            {
                // A refused request gets no completion callback, so the failure is published here.
                screenshotStatus = ScreenshotStatus.Failed;
                screenshotStatus = ScreenshotStatus.NoOperation;
            }
            return result;
        }
        
        /// <summary>
        /// Chooses 3840x1920 output when the first file's Resolution field is 1920 and the encoder
        /// reports 4K support. Otherwise it uses 1920x960. When 4K is wanted but not supported, it
        /// pauses if playing, reports IncapableEncode4K through the callback and falls back to the
        /// smaller size.
        /// </summary>
        public override bool startRecording(DActionPlayer.ShowNotificationCallback callback)
        {
            FileData fileData = _dataSource.GetFileDataAtIndex(0);
            bool hasPermissionToEncode4K = fileData.Resolution == 1920;

            if (hasPermissionToEncode4K && !_encoderCapability.canEncode4K)
            {
                if (playerStatus == PlayerStatus.Started)
                {
                    pause();
                }
                callback.Invoke(EncoderNotice.IncapableEncode4K);
                hasPermissionToEncode4K = false;
            }

            uint OutputWidth = (uint)(hasPermissionToEncode4K ? 3840 : 1920);
            uint OutputHeight = (uint)(hasPermissionToEncode4K ? 1920 : 960);

            // The capture starts at the cached position, which ProgressCallback keeps up to date,
            // converted from milliseconds to 100-ns units.
            long hnsPosition = _msCurrentPosition * 10000;

            // A native result of 0 means the capture started. Only then does the status move to
            // InProgressRecording. Any other value leaves the status unchanged and returns false.
            long result = PlayerNative.DActionPlayerScreenRecordingStartCapture(_playerPtr, hnsPosition, _timeLabelEnabled, (_speedLabelEnabled && fileData.FileType == (byte)FileType.Movie), _titleLabelEnabled, OutputWidth, OutputHeight);
            if (result == 0)
            {
                screenRecordingStatus = ScreenRecordingStatus.InProgressRecording;
            }
            return (result == 0);
        }
        /// <summary>
        /// Asks the native player to end capture and start encoding. A non-zero result marks the
        /// recording as failed at once. Later stages arrive through RecordingStatusCallback.
        /// </summary>
        public override void stopRecording()
        {
            long result = PlayerNative.DActionPlayerScreenRecordingStartEncoding(_playerPtr);
            if (result != 0)
            {
                screenRecordingStatus = ScreenRecordingStatus.Failed;
            }
        }
        /// <summary>
        /// The status becomes Canceled right away. A later Canceled notice from the native side
        /// leaves it unchanged.
        /// </summary>
        public override void cancelRecording()
        {
            PlayerNative.DActionPlayerScreenRecordingCancel(_playerPtr);
            screenRecordingStatus = ScreenRecordingStatus.Canceled;
        }
#endregion

#region "Initialize"
        /// <summary>
        /// The steps must run in this order: reject a repeat call or a missing native handle,
        /// register the callbacks, get the parent window handle, and then create the child GL
        /// window. A parent window with no handle yet, or a failed native initialize, returns false
        /// without setting _initialized.
        /// </summary>
        public override bool initialize(Window parentWindow, Decorator targetElement, System.Windows.Int32Rect glWindowRect)
        {
            if (_initialized)
            {
                return false;
            }

            IntPtr parentControleHandle = IntPtr.Zero;
            IntPtr childControlHandle = IntPtr.Zero;

            if (_playerPtr == IntPtr.Zero)
            {
                return false;
            }

            // Each method is stored in a field before it is registered, so the native player calls
            // delegates that this object keeps alive.
            _callbackNotifyStatus = NotifyStatusCallback;
            _callbackProgress = ProgressCallback;
            _callbackNotifyRate = NotifyRateCallback;
            _callbackNotifyFileChange = NotifyFileChangeCallback;
            _callbackContinuePlaylist = ContinuePlaylistCallback;
            _callbackNotifyError = NotifyErrorCallback;
            _callbackGetFileInfo = GetFileInfoCallback;
            _callbackRecordingStatus = RecordingStatusCallback;
            _callbackRecordingEncoderProgress = RecordingEncoderProgressCallback;
            _callbackScreenshotCompleted = ScreenshotCompletedCallback;
            PlayerNative.DActionPlayerSetDelegate(
                _playerPtr,
                _callbackNotifyStatus,
                _callbackProgress,
                _callbackNotifyRate,
                _callbackContinuePlaylist,
                _callbackNotifyFileChange,
                _callbackNotifyError,
                _callbackGetFileInfo,
                _callbackRecordingStatus,
                _callbackRecordingEncoderProgress,
                _callbackScreenshotCompleted,
                IntPtr.Zero
                );

            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(parentWindow);
            parentControleHandle = windowInteropHelper.Handle;
            if (parentControleHandle == IntPtr.Zero)
            {
                return false;
            }
            // The native side creates the GL window as a child of the parent at the given
            // rectangle and returns its handle. Zero means failure.
            childControlHandle = PlayerNative.DActionPlayerInitialize(_playerPtr, parentControleHandle, glWindowRect.X, glWindowRect.Y, glWindowRect.Width, glWindowRect.Height);

            if (childControlHandle == IntPtr.Zero)
            {
                return false;
            }

            // Written to the field directly, so no change notification is raised here.
            _screenRecordingStatus = ScreenRecordingStatus.NoOperation;

            _glWindowHandle = childControlHandle;
            _parentWindowHandle = parentControleHandle;
            _targetElement = targetElement;
            // Hosts the GL window inside the target decorator. MessageHook sends that window's
            // messages to ControlMsgFilter.
            _classWin32 = new ClassWin32(_glWindowHandle);
            targetElement.Child = _classWin32;
            _classWin32.MessageHook += new HwndSourceHook(ControlMsgFilter);

            // Bit 0 means Full HD encoding and bit 1 means 4K. For example, flags 3 enable both,
            // and flags 1 enable only Full HD.
            uint flags = PlayerNative.DActionPlayerCheckEncodingCapability(_playerPtr);
            _encoderCapability.canEncodeFHD = ((flags & 1u) != 0);
            _encoderCapability.canEncode4K = ((flags & 2u) != 0);

            _initialized = true;

            return true;
        }

        /// <summary>
        /// Shuts the native player down and clears the handle, so the finalizer skips its delete.
        /// Methods called later pass a zero handle.
        /// </summary>
        public override void finalize()
        {
            if (_playerPtr == IntPtr.Zero)
            {
                return;
            }
            PlayerNative.DActionPlayerShutdown(_playerPtr);

            _playerPtr = IntPtr.Zero;
        }

        /// <summary>
        /// Refuses to run without a data source or while recording. It then replaces the native
        /// playlist with every path the data source returns. A failed clear, or a non-zero result
        /// from the native playlist call, gives InternalError. The window is made visible before
        /// that result is checked.
        /// </summary>
        public override OpenResultCode setFile(string filePath, FileType fileType, bool playWhenOpened)
        {
            if (_dataSource == null)
            {
                return OpenResultCode.InternalError;
            }
            if (isScreenRecordingInProgress)
            {
                return OpenResultCode.InProcessRecording;
            }

            _currentFileType = fileType;

            string[] filepaths = _dataSource.GetPlaylistFilepaths(this);

            bool cleared = PlayerNative.DActionPlayerClearPlaylist(_playerPtr);
            if (!cleared)
            { 
                return OpenResultCode.InternalError;
            }

            int count = PlayerNative.DActionPlayerSetPlaylist(_playerPtr, filepaths, filepaths.Count(), playWhenOpened);
            setVisibility(true);

            if (count != 0)
            {
                return OpenResultCode.InternalError;
            }

            return OpenResultCode.NoError;
        }

        /// <summary>
        /// A positive delay repaints from a thread-pool task after the wait. Zero or a negative
        /// delay repaints at once on the calling thread.
        /// </summary>
        public override void RepaintDelay(int millisecondsDelay)
        {
            if (millisecondsDelay> 0)
            {
                Task.Run(async () =>
                {
                    await Task.Delay(millisecondsDelay);

                    PlayerNative.DActionPlayerRepaint(_playerPtr);
                });
            }
            else
            {
                PlayerNative.DActionPlayerRepaint(_playerPtr);
            }
        }

        /// <summary>
        /// Moves and resizes the GL child window, with repaint requested.
        /// </summary>
        public override void setGLWindowRect(Int32Rect glWindowRect)
        {
            ClassWin32.MoveWindow(_glWindowHandle, glWindowRect.X, glWindowRect.Y, glWindowRect.Width, glWindowRect.Height, true);
        }
#endregion

#region Window message handler
        /// <summary>
        /// Win32 message identifiers handled by ControlMsgFilter.
        /// </summary>
        internal const int     WM_MOVE        = 0x0003;
        internal const int     WM_SIZE        = 0x0005;
        internal const int     WM_MOUSEMOVE   = 0x0200;
        internal const int     WM_LBUTTONDOWN = 0x0201;
        internal const int     WM_LBUTTONUP   = 0x0202;
        internal const int     WM_MOUSELEAVE  = 0x02A3;
        internal const int     WM_MOUSEWHEEL  = 0x020A;

        private void resizeGLWindow(int width, int height)
        {
            if (_playerPtr != IntPtr.Zero)
            {
                PlayerNative.DActionPlayerResizeWindow(_playerPtr, width, height);
            }
        }
        private void OnMoveWindow(IntPtr lParam)
        {
            if (_playerPtr != IntPtr.Zero)
            {
                PlayerNative.DActionPlayerRepaint(_playerPtr);
            }
        }
        /// <summary>
        /// WM_SIZE carries the width in the low word and the height in the high word. For example,
        /// 0x01E00280 gives 640 x 480.
        /// </summary>
        private void OnResizeWindow(IntPtr lParam)
        {
            uint w =  (uint)(lParam.ToInt32() & 0xffff);
            uint h =  (uint)((lParam.ToInt32() >> 16) & 0xffff);
            resizeGLWindow((int)w, (int)h);
            return;
        }
        /// <summary>
        /// Each coordinate is cast to Int16 so that positions left of or above the window come out
        /// negative while the mouse is captured. For example, a low word of 0xFFFF gives -1.
        /// </summary>
        private void OnLButtonDown(IntPtr lParam)
        {
            _mousePosX = (Int16)(lParam.ToInt64() & 0xffff);
            _mousePosY = (Int16)((lParam.ToInt64() >> 16) & 0xffff);
            _mouseDown = true;

            PlayerNative.DActionPlayerDragStart(_playerPtr, _mousePosX, _mousePosY);
        }
        /// <summary>
        /// Sends the change since the last move along with the absolute position, then stores the
        /// new position. For example, moving from (100,50) to (110,45) sends a delta of (10,-5).
        /// </summary>
        private void OnMouseMove(IntPtr lParam)
        {
            if (_mouseDown == false) { return; }

            int cx = (Int16)(lParam.ToInt64() & 0xffff);
            int cy = (Int16)((lParam.ToInt64() >> 16) & 0xffff);

            int x = cx - _mousePosX;
            int y = cy - _mousePosY;
            _mousePosX = cx;
            _mousePosY = cy;

            PlayerNative.DActionPlayerDragMove(_playerPtr, x, y, cx, cy);
        }
        /// <summary>
        /// Ends the drag, so later move messages are ignored until the next button press.
        /// </summary>
        private void OnLButtonUp(IntPtr lParam)
        {
            if (_mouseDown == false) { return; }
            _mouseDown = false;
        }

        private bool OnMouseWheel(IntPtr wParam)
        {
            // The high word of the low 32 bits of wParam is the signed wheel delta. A positive
            // value passes true to the zoom call.
            int dw = ((int)wParam.ToInt64() >> 16);
            // A wheel turn over the GL window zooms and is marked handled. Outside the window it
            // only becomes a +1 or -1 wheelEvent, and only when the static flag allows it.
            if (CursorPositionInside())
            {
                bool zoomIn = (dw > 0);
                PlayerNative.DActionPlayerZoom(_playerPtr, (int)_tableType, zoomIn);
                UpdateZoomStatus();
                return true;
            }
            else
            {
                if (_raiseWheelEvent == true)
                {
                    this.wheelEvent = (dw > 0 ? 1 : -1);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Compares the cursor with the GL window rectangle in screen coordinates, and the edges
        /// count as inside. Returns false if either Win32 query fails.
        /// </summary>
        private bool CursorPositionInside()
        {
            ClassWin32.POINT point;
            ClassWin32.RECT rect;
            if (ClassWin32.GetCursorPos(out point) && ClassWin32.GetWindowRect(_glWindowHandle, out rect) && (rect.left <= point.X && rect.right >= point.X) && (rect.top <= point.Y && rect.bottom >= point.Y))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends each message to its handler. WM_MOVE is left unhandled so default processing
        /// continues, and the wheel is marked handled only when OnMouseWheel used it. The return
        /// value is always zero.
        /// </summary>
        private IntPtr ControlMsgFilter(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            handled = false;
            switch (msg)
            {
                case WM_MOVE:
                    OnMoveWindow(lParam);
                    break;
                case WM_SIZE:
                    OnResizeWindow(lParam);
                    handled = true;
                    break;
                case WM_LBUTTONDOWN:
                    OnLButtonDown(lParam);
                    ClassWin32.SetCapture(_classWin32.Hwnd);//For dragging over the control
                    handled = true;
                    break;
                case WM_MOUSEMOVE:
                    // Gives the GL window focus on every mouse move, whether or not a drag is
                    // active.
                    ClassWin32.SetFocus(hwnd);
                    OnMouseMove(lParam);
                    handled = true;
                    break;
                case WM_LBUTTONUP:
                // Leaving the window ends a drag the same way a button release does, and mouse
                // capture is released in both cases.
                case WM_MOUSELEAVE:
                    OnLButtonUp(lParam);
                    ClassWin32.ReleaseCapture();
                    handled = true;
                    break;
                case WM_MOUSEWHEEL:
                    handled = OnMouseWheel(wParam);
                    break;
            }
            return IntPtr.Zero;
        }
#endregion

#region "Private method"
        /// <summary>
        /// Also raises "isPlaying", because that property is computed from the status.
        /// </summary>
        private void UpdatePlayerStatusInternal(PlayerStatus newStatus)
        {
            playerStatus = newStatus;
            NotifyPropertyChanged("isPlaying");
        }

        /// <summary>
        /// Null paths are ignored, and nothing changes when the path is the same. The type is taken
        /// from the extension without regard to case: ".MOV" or ".mov" gives Movie, and any other
        /// extension gives Photo.
        /// </summary>
        private void UpdatePlaybackFile(string filePath)
        {
            if (filePath == null)
            {
                return;
            }

            if (_currentFilePath == null || (_currentFilePath.CompareTo(filePath) != 0))
            {
                FileType fileType = FileType.Photo;
                if (Path.GetExtension(filePath).ToLower().CompareTo(".mov") == 0)
                {
                    fileType = FileType.Movie;
                }
                _currentFilePath = filePath;
                _currentFileType = fileType;
                NotifyPropertyChanged("currentFilePath");
            }
        }

        /// <summary>
        /// Runs the update directly on the dispatcher thread and queues it from any other thread.
        /// Callers that are already queued therefore apply it at once.
        /// </summary>
        private void UpdatePlayerStates(PlayerStatus newStatus)
        {
            Dispatcher d = _targetElement.Dispatcher;
            if (Thread.CurrentThread.Equals(d.Thread) == true)
            {
                UpdatePlayerStatusInternal(newStatus);
            }
            else
            {
                d.BeginInvoke(new Action(() => { UpdatePlayerStatusInternal(newStatus); }));
            }
        }

        private void UpdateZoomStatus()
        {
            bool canZoomIn;
            bool canZoomOut;
            PlayerNative.DActionPlayerGetZoomStatus(_playerPtr, out canZoomIn, out canZoomOut);
            this.canZoomIn = canZoomIn;
            this.canZoomOut = canZoomOut;
        }

        // Callback
        private void NotifyStatusCallback(int status, IntPtr userData)
        {
            // Converts the native integer to PlayerStatus and drops values the enum does not
            // define. On the dispatcher, Opened refreshes the zoom flags and Paused schedules a
            // repaint 300 ms later.
            PlayerStatus newStatus = (PlayerStatus)Enum.ToObject(typeof(PlayerStatus), status);
            if (Enum.IsDefined(typeof(PlayerStatus), newStatus))
            {
                _targetElement.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        UpdatePlayerStates(newStatus);
                        if (newStatus.Equals(PlayerStatus.Opened) == true)
                        {
                            UpdateZoomStatus();
                        }
                        else if (newStatus.Equals(PlayerStatus.Paused) == true)
                        {
                            RepaintDelay(300);
                        }
                    })
                    );
            }
        }

        /// <summary>
        /// Converts 100-ns units to milliseconds on the dispatcher. For example, 12,345,678 becomes
        /// 1,234 ms.
        /// </summary>
        private void ProgressCallback(long hnsTime, IntPtr userData)
        {
            _targetElement.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    long msTime = hnsTime / 10000;
                    currentPosition = msTime;

                }));
        }

        /// <summary>
        /// Stores the native rate as the current speed. "isPlaying" is raised alongside it.
        /// </summary>
        private void NotifyRateCallback(float rate, IntPtr userData)
        {
            _targetElement.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    currentPlaySpeed = rate;
                    NotifyPropertyChanged("isPlaying");
                }));
        }

        /// <summary>
        /// Stores the new file's playlist offset in milliseconds and updates the current path and
        /// type. Both happen in one queued action, so they change together.
        /// </summary>
        void NotifyFileChangeCallback(string filePath, long hnsSegmentOffset, IntPtr userData)
        {
            _targetElement.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    _msSegmentOffset = hnsSegmentOffset / 10000;
                    UpdatePlaybackFile(filePath);
                }));
        }

        /// <summary>
        /// The native player waits for this call before going on. At the end of the playlist, when
        /// not recording, a playback delegate that returns false stops the continue call. A missing
        /// delegate, any other code, or a recording in progress always leads to the continue call.
        /// </summary>
        void ContinuePlaylistCallback(ulong param, IntPtr userData)
        {
            _targetElement.Dispatcher.BeginInvoke(
            new Action(() =>
            {
                ResumeCode result = (ResumeCode)Enum.ToObject(typeof(ResumeCode), param);
                if ((Enum.IsDefined(typeof(ResumeCode), result) == true) && (result.Equals(ResumeCode.EndOfPlaylist) == true) && !isScreenRecordingInProgress)
                {
                    // Completion delegate
                    if (_playbackDelegate?.ShouldCompleteThePlayback() == false)
                    {
                        //don't raise completion delegate while the player might be in other state, then just skip continue playlist.
                        return;
                    }
                }

                //Do continue playlist
                PlayerNative.DActionPlayerContinuePlaylist(_playerPtr, param);
            }));
        }

        #region Callback for getting file info
        /// <summary>
        /// Published on the dispatcher. Every native error code replaces the previous one.
        /// </summary>
        void NotifyErrorCallback(uint errorCode, IntPtr userData)
        {
            _targetElement.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    error = errorCode;
                }));
        }
        /// <summary>
        /// Runs on the thread that makes the native call, not on the dispatcher. It sends one speed
        /// per location, with -1 for a missing speed, along with the recording time in Unix
        /// seconds, the file rotation angle, the stitch parameters, and the title (empty when
        /// none). The file data at that index and its RecDate must exist.
        /// </summary>
        void GetFileInfoCallback(string filePath, uint unFileIndex, IntPtr userData)
        {
            FileData fileData = _dataSource.GetFileDataAtIndex((int)unFileIndex);
            string title = _dataSource.DisplayTitleAtIndex((int)unFileIndex);

            List<float> speeds = new List<float>();
            if (fileData.Locations != null)
            {
                foreach (LocationData loc in fileData.Locations)
                {
                    if (loc.Speed == null)
                    {
                        speeds.Add(-1.0f);
                    }
                    else
                    {
                        speeds.Add((float)loc.Speed);
                    }
                }
            }

            if (title == null)
            {
                title = "";
            }

            DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var epochDiff = (fileData.RecDate.Value - epochStart).TotalSeconds;
            ulong epoch = (ulong)epochDiff;

            PlayerNative.DActionPlayerSetFileInfo(
                _playerPtr,
                filePath,
                unFileIndex,
                epoch,
                speeds.ToArray(),
                (uint)speeds.Count,
                ((RotateType)fileData.RotateType).ToAngle(),
                fileData.StitchParameters,
                title);
        }
        
#endregion

        #region Callback for screen recording
        /// <summary>
        /// Recorded maps to Succeeded and RecordingFailed maps to Failed. Canceled keeps the status
        /// that cancelRecording set. These three then let the native recorder continue. Any other
        /// code means encoding is under way: the status becomes InProgressEncoding and no continue
        /// call is made.
        /// </summary>
        private void RecordingStatusCallbackInternal(uint recordingStatus)
        {
            bool needToContinue = true;
            switch (recordingStatus)
            {
                case (uint)PlayerNative.RecordingStatus.Recorded:
                    screenRecordingStatus = ScreenRecordingStatus.Succeeded;
                    break;
                case (uint)PlayerNative.RecordingStatus.RecordingFailed:
                    screenRecordingStatus = ScreenRecordingStatus.Failed;
                    break;
                case (uint)PlayerNative.RecordingStatus.Canceled:
                    break;
                default:
                    needToContinue = false;
                    {
                        screenRecordingStatus = ScreenRecordingStatus.InProgressEncoding;
                    }
                    break;
            }
            if (needToContinue)
            {
                PlayerNative.DActionPlayerScreenRecordingContinue(_playerPtr);
            }
        }

        /// <summary>
        /// On success the output is moved into the temp directory with a "tmp-" prefix. Any file
        /// already at that path is deleted first, because File.Move fails when the target exists. A
        /// missing output file turns the status into RecordingFailed. The file work runs on the
        /// callback thread, and the status update is queued on the dispatcher.
        /// </summary>
        void RecordingStatusCallback(uint recordingStatus, string outputFilePath, IntPtr userData)
        {
            if (recordingStatus == (UInt32)PlayerNative.RecordingStatus.Recorded)
            {
                //Move the recorded file aside in order to avoid collision with the next screen recording.
                string filename = "tmp-" + System.IO.Path.GetFileName(outputFilePath);
                string path = System.IO.Path.Combine(FilePathUtil.GetTmpDirectoryPath(), filename);
                File.Delete(path);
                if (System.IO.File.Exists(outputFilePath))
                {
                    File.Move(outputFilePath, path);
                    _screenRecordingFilePath = path;
                }
                else
                {
                    recordingStatus = (UInt32)PlayerNative.RecordingStatus.RecordingFailed;
                }
            }

            _targetElement.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    RecordingStatusCallbackInternal(recordingStatus);
                }));
        }
        
        /// <summary>
        /// Set on the callback thread without going through the dispatcher, so the change
        /// notification is raised on that thread.
        /// </summary>
        void RecordingEncoderProgressCallback(float progress, IntPtr userData)
        {
            encodingProgress = progress;
        }

#endregion

        #region Screenshot
        void ScreenshotCompletedCallback(
            bool success,
            string outputFilePath,
            IntPtr userData)
        {
            // The output path is stored before the queued update, so it is already set when
            // listeners see the new status.
            ScreenshotStatus newStatus = (success) ? ScreenshotStatus.Succeeded : ScreenshotStatus.Failed;
            _screenshotFilePath = outputFilePath;

            _targetElement.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    // Listeners see Succeeded or Failed, then NoOperation, which allows the next
                    // takeScreenshot. The native player is told afterward that the completion has
                    // been handled.
                    screenshotStatus = newStatus;
                    screenshotStatus = ScreenshotStatus.NoOperation;
                    PlayerNative.DActionPlayerCallbackScreenshotCompletion(_playerPtr);
                }));
        }
        #endregion

        /// <summary>
        /// The encoder shares this player's native handle and gets this player instance as well.
        /// </summary>
        public override DActionEncoder CreateEquirectangularEncoder()
        {
            return new DActionEqrectEncoder(_playerPtr, this);
        }
#endregion
    }
}
