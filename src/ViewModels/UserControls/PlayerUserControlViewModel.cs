/*
 * Connects the player part's controls to the shared DActionPlayer. It holds the list of files to
 * play, forwards button commands and writes of seek position, gamma and view mode to the player,
 * and serves the file list, file data and title label back to the player as its playlist source.
 * Player must be set before a file is opened: setting it makes this object the player's data
 * source and subscribes to its PropertyChanged, whose lower camel case names
 * OnPlayerPropertyChanged re-raises under this class's Pascal case names. Getters that read from
 * the player fall back to false, zero or Original while no player is set, and the export and
 * upload messages are rebuilt on each read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using QuaroTia.Common.Commands;
using QuaroTia.Common.Messages;
using QuaroTia.Models.DataBase;
using QuaroTia.Player;

namespace QuaroTia.ViewModels.UserControls
{
    /// <summary>
    /// View model for the player part; it also serves as the player's playlist source, so the
    /// player reads the file list and the title label from here.
    /// </summary>
    internal class PlayerUserControlViewModel : ViewModelBase, DActionPlayer.PlaylistSource
    {
        /// <summary>
        /// 再生するファイルのリスト
        /// </summary>
        List<FileData> _Files;


        #region FileData プロパティ

        /// <summary>
        /// Written directly by the constructor, so the first file is in place without a
        /// notification; later changes go through the private setter.
        /// </summary>
        FileData _FileData;
        /// <summary>
        /// 現在再生しているファイル(ファイルが無い場合はnull)
        /// </summary>
        public FileData FileData
        {
            get { return this._FileData; }
            private set
            {
                // Setting the file that is already current raises nothing.
                if (this._FileData != value)
                {
                    this._FileData = value;
                    this.RaisePropertyChanged("FileData");
                }
            }
        }

        /// <summary>
        /// プレイヤーが次のファイルに進んだ際に現在のファイルを更新する
        /// </summary>
        public void UpdateFileData(FileData fileData)
        {
            // Goes through the setter, so a repeated report of the same file raises no FileData
            // notification.
            this.FileData = fileData;
        }
        #endregion


        /// <summary>
        /// グループ(Rno)単位の再生かどうか
        /// </summary>
        public bool IsGroup { get; private set; }

        /// <summary>
        /// ファイルを開いた時に再生を開始するかどうか
        /// </summary>
        public bool PlayWhenOpened { get; private set; }


        #region Title プロパティ

        /// <summary>
        /// The constructor writes this field directly, so the initial title raises no notification.
        /// </summary>
        string _Title;
        /// <summary>
        /// タイトルラベルの文字列
        /// </summary>
        public string Title
        {
            get { return this._Title; }
            set
            {
                if (this._Title != value)
                {
                    this._Title = value;
                    this.RaisePropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// タイトルラベルの文字列をクリアする(フォルダ読み込み時)
        /// </summary>
        public void ResetTitle()
        {
            // Goes through the setter so the bound label clears; DisplayTitleAtIndex then returns
            // null for every index.
            this.Title = null;
        }
        #endregion


        #region Player プロパティ

        DActionPlayer _Player;
        /// <summary>
        /// 共有のプレイヤー。PlayerUserControlがファイルを開く前に設定する
        /// </summary>
        public DActionPlayer Player
        {
            get { return this._Player; }
            set
            {
                // The handler is taken off the previous player first, so swapping players leaves
                // one subscription and no reactions to the old player's changes.
                if (this._Player != null)
                {
                    this._Player.PropertyChanged -= this.OnPlayerPropertyChanged;
                }

                // A null value detaches this view model; the state getters then fall back to their
                // defaults.
                this._Player = value;

                // The player reads the playlist from its data source, so setFile fails unless this
                // view model has been given to it first.
                if (this._Player != null)
                {
                    this._Player.dataSource = this;
                    this._Player.PropertyChanged += this.OnPlayerPropertyChanged;
                }

                // Every property that reads from the player is announced, because each can change
                // value when the player is swapped; for example, IsPlaying falls back to false
                // when Player is set to null.
                this.RaisePropertyChanged("Player");
                this.RaisePropertyChanged("HasPlayer");
                this.RaisePropertyChanged("IsPlaying");
                this.RaisePropertyChanged("IsRecording");
                this.RaisePropertyChanged("CurrentPosition");
                this.RaisePropertyChanged("CanZoomIn");
                this.RaisePropertyChanged("CanZoomOut");
                RaiseTableTypeChanged();
                RaiseMessagesChanged();
            }
        }
        #endregion


        #region Gamma プロパティ

        /// <summary>
        /// Kept here as well as in the player, so the messages can read it without a player and it
        /// survives a player swap.
        /// </summary>
        int _Gamma = 10;
        /// <summary>
        /// ガンマ値
        /// </summary>
        public int Gamma
        {
            get { return this._Gamma; }
            set
            {
                // The player is shared between files, so the value is sent every time it is set,
                // even when it equals the current one; PlayerUserControl sets 10 for each file.
                this._Gamma = value;
                // With no player the value is only stored; the Player setter does not send it, so
                // it reaches a player only when Gamma is set again.
                this.Player?.setGamma(value);
                this.RaisePropertyChanged("Gamma");
                // Gamma is part of both messages, so they are announced again.
                RaiseMessagesChanged();
            }
        }
        #endregion


        #region プレイヤーの状態

        /// <summary>
        /// プレイヤーが設定されているかどうか(シークバーはこの間だけ有効)
        /// </summary>
        public bool HasPlayer
        {
            get { return this.Player != null; }
        }

        /// <summary>
        /// 再生中かどうか
        /// </summary>
        public bool IsPlaying
        {
            // Without a player this reads false, so the play button shows its stopped state.
            get { return this.Player?.isPlaying ?? false; }
        }

        /// <summary>
        /// 画面録画中(エンコード中を含む)かどうか
        /// </summary>
        public bool IsRecording
        {
            get
            {
                // status is null when no player is set; null equals neither recording status, so
                // the result is false.
                var status = this.Player?.screenRecordingStatus;
                return status == DActionPlayer.ScreenRecordingStatus.InProgressRecording
                    || status == DActionPlayer.ScreenRecordingStatus.InProgressEncoding;
            }
        }

        /// <summary>
        /// 拡大できるかどうか
        /// </summary>
        public bool CanZoomIn
        {
            get { return this.Player?.canZoomIn ?? false; }
        }

        /// <summary>
        /// 縮小できるかどうか
        /// </summary>
        public bool CanZoomOut
        {
            get { return this.Player?.canZoomOut ?? false; }
        }

        /// <summary>
        /// 再生リスト全体の再生時間(ミリ秒)。The player's position counts from the start of the
        /// playlist, so the seek bar spans every file of a group.
        /// </summary>
        public long PlaybackDurationMillis
        {
            // Files without a duration count as 0; for example, durations 60000, null and 30000
            // give 90000. With no file list the result is 0.
            get { return _Files?.Sum(x => x.PlaybackDurationMillis ?? 0) ?? 0; }
        }

        /// <summary>
        /// 再生位置(ミリ秒)。設定するとシークする
        /// </summary>
        public long CurrentPosition
        {
            // Without a player the position reads 0, which puts the seek bar at its start.
            get { return this.Player?.currentPosition ?? 0; }
            set
            {
                // The seek bar writes here only when the user moves it; the player's own position
                // updates come back through the currentPosition notification.
                this.Player?.seek(value);
            }
        }
        #endregion


        #region 表示モード

        /// <summary>
        /// 表示モード
        /// </summary>
        public MappingTableType TableType
        {
            // Without a player the mode reads as Original, so IsOriginalMode is the checked
            // button.
            get { return this.Player?.tableType ?? MappingTableType.Original; }
            set
            {
                // Without a player the write is dropped. Nothing is raised here; the new mode is
                // announced when the player reports tableType.
                if (this.Player != null)
                {
                    this.Player.tableType = value;
                }
            }
        }

        // The view mode radio buttons bind one of these each. Only the button being checked sets
        // the mode; the others being unchecked do nothing.
        public bool IsOriginalMode
        {
            get { return this.TableType == MappingTableType.Original; }
            set { if (value) this.TableType = MappingTableType.Original; }
        }

        public bool IsTwinCutMode
        {
            get { return this.TableType == MappingTableType.TwinCut; }
            set { if (value) this.TableType = MappingTableType.TwinCut; }
        }

        public bool IsPanoramaMode
        {
            get { return this.TableType == MappingTableType.Panorama; }
            set { if (value) this.TableType = MappingTableType.Panorama; }
        }

        public bool IsAngleCutMode
        {
            get { return this.TableType == MappingTableType.AngleCut; }
            set { if (value) this.TableType = MappingTableType.AngleCut; }
        }

        public bool IsCircleInMode
        {
            get { return this.TableType == MappingTableType.CircleIn; }
            set { if (value) this.TableType = MappingTableType.CircleIn; }
        }

        /// <summary>
        /// The mode and all five flags are raised together, so each radio button re-reads its
        /// checked state after any mode change.
        /// </summary>
        void RaiseTableTypeChanged()
        {
            this.RaisePropertyChanged("TableType");
            this.RaisePropertyChanged("IsOriginalMode");
            this.RaisePropertyChanged("IsTwinCutMode");
            this.RaisePropertyChanged("IsPanoramaMode");
            this.RaisePropertyChanged("IsAngleCutMode");
            this.RaisePropertyChanged("IsCircleInMode");
        }
        #endregion


        #region 書き出し・アップロードのメッセージ

        /// <summary>
        /// パノラマ書き出しのメッセージ
        /// </summary>
        public PanoramaExportMessage PanoramaExportMessage
        {
            get
            {
                // A new object is built on each read from the current files, gamma and panorama
                // angle; InputFilePaths is null when there is no file list, and the angle is 0
                // without a player.
                return new PanoramaExportMessage()
                {
                    InputFilePaths = GetFilePaths(),
                    InputGamma = this.Gamma,
                    InputRotateAngle = this.Player?.panoramaAngle ?? 0
                };
            }
        }

        /// <summary>
        /// YouTubeアップロードのメッセージ
        /// </summary>
        public SNSUploadMessage SNSUploadMessage
        {
            get
            {
                // Built the same way as PanoramaExportMessage, with a fixed SNS type added.
                return new SNSUploadMessage()
                {
                    InputFilePaths = GetFilePaths(),
                    // 2 is YouTube
                    SNSType = 2,
                    InputGamma = this.Gamma,
                    InputRotateAngle = this.Player?.panoramaAngle ?? 0
                };
            }
        }

        /// <summary>
        /// The messages are built on each read, so a change of gamma or angle only has to be
        /// announced.
        /// </summary>
        void RaiseMessagesChanged()
        {
            // Both are raised together because they share the gamma and angle inputs.
            this.RaisePropertyChanged("PanoramaExportMessage");
            this.RaisePropertyChanged("SNSUploadMessage");
        }
        #endregion


        #region OnPlayPauseClicked イベント

        DelegateCommand _OnPlayPauseClicked;
        /// <summary>
        /// 再生・一時停止ボタンが押された際のイベント
        /// </summary>
        public DelegateCommand OnPlayPauseClicked
        {
            get
            {
                // Created on first read and cached, so every read returns the same command
                // instance.
                if (_OnPlayPauseClicked == null)
                {
                    _OnPlayPauseClicked = new DelegateCommand(() =>
                    {
                        // Without a player the button does nothing.
                        if (this.Player == null)
                        {
                            return;
                        }
                        // The choice follows the player's current isPlaying rather than a cached
                        // flag, so a pause started elsewhere is respected.
                        if (this.Player.isPlaying)
                        {
                            this.Player.pause();
                        }
                        else
                        {
                            this.Player.play();
                        }
                    });
                }
                return _OnPlayPauseClicked;
            }
        }
        #endregion


        #region OnSpeedReverseClicked イベント

        DelegateCommand _OnSpeedReverseClicked;
        /// <summary>
        /// 巻き戻しボタンが押された際のイベント
        /// </summary>
        public DelegateCommand OnSpeedReverseClicked
        {
            get
            {
                if (_OnSpeedReverseClicked == null)
                {
                    _OnSpeedReverseClicked = new DelegateCommand(() =>
                    {
                        // The null-conditional call makes this a no-op while no player is set, as
                        // in the other speed and zoom commands.
                        this.Player?.changeSpeedReverse();
                    });
                }
                return _OnSpeedReverseClicked;
            }
        }
        #endregion


        #region OnSpeedForwardClicked イベント

        DelegateCommand _OnSpeedForwardClicked;
        /// <summary>
        /// 早送りボタンが押された際のイベント
        /// </summary>
        public DelegateCommand OnSpeedForwardClicked
        {
            get
            {
                if (_OnSpeedForwardClicked == null)
                {
                    _OnSpeedForwardClicked = new DelegateCommand(() =>
                    {
                        this.Player?.changeSpeedForward();
                    });
                }
                return _OnSpeedForwardClicked;
            }
        }
        #endregion


        #region OnZoomInClicked イベント

        DelegateCommand _OnZoomInClicked;
        /// <summary>
        /// 拡大ボタンが押された際のイベント
        /// </summary>
        public DelegateCommand OnZoomInClicked
        {
            get
            {
                if (_OnZoomInClicked == null)
                {
                    _OnZoomInClicked = new DelegateCommand(() =>
                    {
                        this.Player?.zoomIn();
                    });
                }
                return _OnZoomInClicked;
            }
        }
        #endregion


        #region OnZoomOutClicked イベント

        DelegateCommand _OnZoomOutClicked;
        /// <summary>
        /// 縮小ボタンが押された際のイベント
        /// </summary>
        public DelegateCommand OnZoomOutClicked
        {
            get
            {
                if (_OnZoomOutClicked == null)
                {
                    _OnZoomOutClicked = new DelegateCommand(() =>
                    {
                        this.Player?.zoomOut();
                    });
                }
                return _OnZoomOutClicked;
            }
        }
        #endregion


        #region OnRotateClicked イベント

        DelegateCommand _OnRotateClicked;
        /// <summary>
        /// 回転ボタンが押された際のイベント
        /// </summary>
        public DelegateCommand OnRotateClicked
        {
            get
            {
                if (_OnRotateClicked == null)
                {
                    _OnRotateClicked = new DelegateCommand(() =>
                    {
                        // Does nothing without a player; any change in angle comes back through
                        // the panoramaAngle notification.
                        this.Player?.toggleRotate();
                    });
                }
                return _OnRotateClicked;
            }
        }
        #endregion


        #region OnTitleApplyClicked イベント

        DelegateCommand _OnTitleApplyClicked;
        /// <summary>
        /// ラベル設定ボタンが押された際のイベント
        /// </summary>
        public DelegateCommand OnTitleApplyClicked
        {
            get
            {
                if (_OnTitleApplyClicked == null)
                {
                    _OnTitleApplyClicked = new DelegateCommand(() =>
                    {
                        // The current Title is passed along with the render settings; with no
                        // player nothing happens.
                        this.Player?.updateRenderSettings(true, true, true, this.Title);
                    });
                }
                return _OnTitleApplyClicked;
            }
        }
        #endregion


        #region OnScreenshotClicked イベント

        DelegateCommand _OnScreenshotClicked;
        /// <summary>
        /// スクリーンショットボタンが押された際のイベント
        /// </summary>
        public DelegateCommand OnScreenshotClicked
        {
            get
            {
                if (_OnScreenshotClicked == null)
                {
                    _OnScreenshotClicked = new DelegateCommand(() =>
                    {
                        // The result arrives later as a screenshotStatus change, which
                        // MainWindowViewModel handles.
                        this.Player?.takeScreenshot(true, true, true);
                    });
                }
                return _OnScreenshotClicked;
            }
        }
        #endregion


        #region OnStartRecordingClicked イベント

        DelegateCommand _OnStartRecordingClicked;
        /// <summary>
        /// 録画開始ボタンが押された際のイベント
        /// </summary>
        public DelegateCommand OnStartRecordingClicked
        {
            get
            {
                if (_OnStartRecordingClicked == null)
                {
                    _OnStartRecordingClicked = new DelegateCommand(() =>
                    {
                        // The callback receives encoder notices; only IncapableEncode4K shows a
                        // dialog, and any other notice is ignored.
                        this.Player?.startRecording((DActionPlayer.EncoderNotice notice) =>
                        {
                            // 4K出力できない場合はHDで録画する旨を通知
                            if (notice == DActionPlayer.EncoderNotice.IncapableEncode4K)
                            {
                                var title = Properties.Languages.InformationCommonTitle;
                                var message = Properties.Languages.InfoMessageIncapableEncode4K;
                                ShowInformationDialog(title, message, MessageBoxImage.Information);
                            }
                        });
                    });
                }
                return _OnStartRecordingClicked;
            }
        }
        #endregion


        #region OnStopRecordingClicked イベント

        DelegateCommand _OnStopRecordingClicked;
        /// <summary>
        /// 録画停止ボタンが押された際のイベント
        /// </summary>
        public DelegateCommand OnStopRecordingClicked
        {
            get
            {
                if (_OnStopRecordingClicked == null)
                {
                    _OnStopRecordingClicked = new DelegateCommand(() =>
                    {
                        // Only a running recording is stopped. Stopping starts the encoding; its
                        // progress and result are reported through screenRecordingStatus, which
                        // MainWindowViewModel handles.
                        if (this.Player?.screenRecordingStatus == DActionPlayer.ScreenRecordingStatus.InProgressRecording)
                        {
                            // Player is not null here, because the null-conditional comparison
                            // above is false when Player is null.
                            this.Player.stopRecording();
                        }
                    });
                }
                return _OnStopRecordingClicked;
            }
        }
        #endregion


        /// <summary>
        /// プレイヤーのプロパティに変更があった時
        /// </summary>
        void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Names not listed here raise nothing on this view model.
            switch (e.PropertyName)
            {
                // PlayerUserControl listens for "IsRecording" to update the seek bar.
                case "isRecording": this.RaisePropertyChanged("IsRecording"); break;
                case "isPlaying": this.RaisePropertyChanged("IsPlaying"); break;
                case "currentPosition": this.RaisePropertyChanged("CurrentPosition"); break;
                case "canZoomIn": this.RaisePropertyChanged("CanZoomIn"); break;
                case "canZoomOut": this.RaisePropertyChanged("CanZoomOut"); break;
                // A mode change can come from the player itself, so the flags are refreshed here
                // as well as when Player is set.
                case "tableType": RaiseTableTypeChanged(); break;
                // The panorama angle feeds InputRotateAngle in both messages.
                case "panoramaAngle": RaiseMessagesChanged(); break;
            }
        }

        /// <summary>
        /// 再生するファイルのパス
        /// </summary>
        string[] GetFilePaths()
        {
            // Null when there is no file list; an empty list gives an empty array.
            return _Files?.Select(x => x.FilePath).ToArray();
        }


        #region PlaylistSource

        public string[] GetPlaylistFilepaths(DActionPlayer player)
        {
            // The player always receives an array: it is empty, never null, when there is no file
            // list.
            return GetFilePaths() ?? new string[0];
        }

        public FileData GetFileDataAtIndex(int index)
        {
            // A missing list or an index outside 0 to Count - 1 returns null instead of throwing.
            if (_Files == null || index < 0 || index >= _Files.Count)
            {
                return null;
            }
            return _Files[index];
        }

        public string DisplayTitleAtIndex(int index)
        {
            // The same title label is shown for every file of the playlist.
            return this.Title;
        }
        #endregion


        /// <summary>
        /// files may be null, in which case FileData starts as null and the playlist is empty.
        /// Player is not set here and must be assigned before a file is opened.
        /// </summary>
        public PlayerUserControlViewModel(List<FileData> files, bool isGroup, bool playWhenOpened, string title)
        {
            this._Files = files;
            this._FileData = files?.FirstOrDefault();
            this.IsGroup = isGroup;
            this.PlayWhenOpened = playWhenOpened;
            this._Title = title;
        }

        /// <summary>
        /// プレイヤーから切り離す(共有のプレイヤーは破棄しない)
        /// </summary>
        public override void Dispose()
        {
            // Only the subscription is removed, so the shared player, which is not disposed here,
            // stops calling back into this view model.
            if (this._Player != null)
            {
                this._Player.PropertyChanged -= this.OnPlayerPropertyChanged;
                this._Player = null;
            }
            base.Dispose();
        }
    }
}
