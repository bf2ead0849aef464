/*
 * Drives the main window. A chosen folder is loaded by FileLoader into the database, categories
 * are built from what was found, and picking a category fetches rows from DBManager into Files.
 * Picking a file or a group header builds new player and map view models. _AllFiles holds the last
 * fetch unfiltered, and _Files is the bound list. The OnPropertyChanged override reacts to
 * Categories, SelectedCategory and SelectedFile, and OnPlayerPropertyChanged reacts to player
 * changes. Startup runs OnContentRendered, then the version check, then CreatePlayerInstance and
 * OpenFileDialogIfNeeded.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;

using Microsoft.Maps.MapControl.WPF;

using QuaroTia.Common;
using QuaroTia.Common.Messages;
using QuaroTia.Common.Commands;
using QuaroTia.Common.Exceptions;
using QuaroTia.Views;
using QuaroTia.Models;
using QuaroTia.Models.DataBase;
using QuaroTia.Models.MediaInfo;
using QuaroTia.ViewModels.UserControls;
using QuaroTia.Player;
using System.IO;
using FileType = QuaroTia.Common.FileType;

namespace QuaroTia.ViewModels
{
    /// <summary>
    /// Implementing PlaybackDelegate lets this view model be handed to the player in
    /// CreatePlayerInstance, where ShouldCompleteThePlayback decides whether playback stops at the
    /// end of a file or moves on to the next movie.
    /// </summary>
    internal class MainWindowViewModel : ViewModelBase, DActionPlayer.PlaybackDelegate
    {
        /// <summary>
        /// ロード完了イベント
        /// </summary>
        DelegateCommand _OnContentRendered;

        /// <summary>
        /// バージョン取得完了イベント
        /// </summary>
        DelegateCommand<bool> _OnGetVersionInfoCompleted;

        /// <summary>
        /// バージョン案内ダイアログクローズイベント
        /// </summary>
        DelegateCommand _OnVersionInfoClosed;

        /// <summary>
        /// 削除ショートカットイベント
        /// </summary>
        DelegateCommand _OnDeleteFileShortCutPressed;


        #region ListBoxItemのバインド制御

        /// <summary>
        /// リストのカテゴリの高さ
        /// </summary>
        int _CategoryListHeight;

        /// <summary>
        /// Cellの高さ
        /// </summary>
        static int CategoryCellHeight = 34;

        /// <summary>
        /// カテゴリーテンプレート
        /// </summary>
        private static readonly List<Category> CategoryTemplates = new List<Category>()
        {
            new Category()
            {
                // 通常
                Name = ResourceUtil.GetLanguagesResource("CategoryNameGeneral"),
                Tag = RecType.GENERAL,
                Type = FileType.MOVIE,
                Mode = CameraMode.NONE
            },
            new Category()
            {
                // 衝撃
                Name = ResourceUtil.GetLanguagesResource("CategoryNameCrash"),
                Tag = RecType.CRASH,
                Type = FileType.MOVIE,
                Mode = CameraMode.NONE
            },
            new Category()
            {
                // 駐車
                Name = ResourceUtil.GetLanguagesResource("CategoryNameParking"),
                Tag = RecType.GENERAL,
                Type = FileType.MOVIE,
                Mode = CameraMode.PARKING
            },
            new Category()
            {
                // 駐車衝撃
                Name = ResourceUtil.GetLanguagesResource("CategoryNameParkingCrash"),
                Tag = RecType.CRASH,
                Type = FileType.MOVIE,
                Mode = CameraMode.PARKING
            },
            new Category()
            {
                // 手動録画
                Name = ResourceUtil.GetLanguagesResource("CategoryNameManual"),
                Tag = RecType.MANUAL,
                Type = FileType.MOVIE,
                Mode = CameraMode.NONE
            }
        };

        /// <summary>
        /// 「すべて」カテゴリー
        /// </summary>
        private static readonly Category CategoryAll = new Category()
        {
            // すべて
            Name = ResourceUtil.GetLanguagesResource("CategoryNameAll"),
            Tag = RecType.NONE,
            Type = FileType.NONE
        };

        /// <summary>
        /// 写真カテゴリー
        /// </summary>
        private static readonly Category CategoryPicture = new Category()
        {
            // 写真
            Name = ResourceUtil.GetLanguagesResource("CategoryNamePicture"),
            Tag = RecType.NONE,
            Type = FileType.PICTURE
        };

        /// <summary>
        /// 初期値カテゴリー
        /// </summary>
        private static readonly ObservableCollection<Category> DefaultCategories = new ObservableCollection<Category>()
        {
            CategoryAll
        };

        /// <summary>
        /// リストのカテゴリの高さ
        /// </summary>
        public int CategoryListHeight
        {
            get { return _CategoryListHeight; }
            // Set only from OnPropertyChanged when Categories changes, as the category count times
            // CategoryCellHeight; for example three categories give 3 × 34 = 102.
            private set
            {
                // Skipping equal values keeps the view from re-laying out the category list when
                // the count has not changed.
                if (this._CategoryListHeight != value)
                {
                    this._CategoryListHeight = value;
                    this.RaisePropertyChanged("CategoryListHeight");
                }
            }
        }


        #region Categories プロパティ

        /// <summary>
        /// Holds either the shared static DefaultCategories instance, which contains only the "All"
        /// category, or a fresh collection built by GetCategories.
        /// </summary>
        ObservableCollection<Category> _Categories;
        /// <summary>
        /// 絞り込みに使用するカテゴリ
        /// </summary>
        public ObservableCollection<Category> Categories
        {
            get { return _Categories; }
            private set
            {
                // This is a reference comparison, so assigning the same instance raises nothing;
                // LoadFolder sets null first so that even a repeated DefaultCategories assignment
                // produces a notification and the height is recomputed.
                if (this._Categories != value)
                {
                    this._Categories = value;
                    this.RaisePropertyChanged("Categories");
                }
            }
        }
        #endregion


        #region SelectedCategory プロパティ

        /// <summary>
        /// Categories are static template instances, so the selected value is compared by reference
        /// against those shared objects.
        /// </summary>
        Category _SelectedCategory;
        /// <summary>
        /// 現在選択されている絞り込みカテゴリ
        /// </summary>
        public Category SelectedCategory
        {
            get { return this._SelectedCategory; }
            set
            {
                // Reselecting the same category instance raises nothing and so does not refetch;
                // LoadFolder clears this to null before selecting again so that FetchFiles always
                // runs after a folder load.
                if (this._SelectedCategory != value)
                {
                    this._SelectedCategory = value;
                    this.RaisePropertyChanged("SelectedCategory");
                }
            }
        }
        #endregion


        #region Files プロパティ

        /// <summary>
        /// Null rather than an empty collection when a category yields no rows; FetchFiles enforces
        /// that rule.
        /// </summary>
        ObservableCollection<FileData> _Files;

        /// <summary>
        /// 現在のカテゴリで取得したすべてのファイル
        /// </summary>
        List<FileData> _AllFiles;

        /// <summary>
        /// 現在絞り込みされているファイルのリスト
        /// </summary>
        public ObservableCollection<FileData> Files
        {
            get { return _Files; }
            // Private so that only FetchFiles and DisplayDateFormatChanged replace the list.
            private set 
            {
                if (this._Files != value)
                {
                    this._Files = value;
                    this.RaisePropertyChanged("Files");
                    // Raised after the Files notification so listeners of OnListItemChanged see
                    // the new collection; it fires only when the reference changes, which is why
                    // DisplayDateFormatChanged builds a new collection to force a refresh.
                    NotifyListItemChanged();
                }
            }
        }

        /// <summary>
        /// ファイルリスト取得
        /// </summary>
        void FetchFiles(Category category)
        {
            // A null category, which LoadFolder and the constructor produce while resetting,
            // empties the list and the selection instead of querying the database.
            if(category == null)
            {
                this.Files = null;
                this.SelectedFile = null;
                return;
            }

            try
            {
                // Enum values are passed as ints; the "All" category has Type and Tag NONE and
                // leaves Mode at its default, while the picture category sets only Type to
                // PICTURE.
                var files = DBManager.FindFiles(
                (int)category.Type,
                (int)category.Tag,
                (int)category.Mode);
                // _AllFiles keeps the raw result even when it is empty, while Files turns empty
                // into null; SelectRno and DisplayDateFormatChanged read from _AllFiles.
                _AllFiles = files;
                // For example, a query that returns zero rows leaves Files null, so the list shows
                // nothing rather than an empty collection.
                this.Files = (files == null || files.Count() == 0) ? null : new ObservableCollection<FileData>(files);
            }
            catch (DBException ex)
            {
                // Only DBException is handled here; the list is cleared and the full exception
                // text is appended to the unexpected-error message.
                this.Files = null;
                var title = Properties.Languages.ErrorCommonTitle;
                var message = Properties.Languages.ErrorUnexpectedMessage + "\n\n" + ex;
                ShowInformationDialog(title, message, MessageBoxImage.Error);
            }
        }
        #endregion

        #endregion

        #region SelectedFile プロパティ

        /// <summary>
        /// 現在選択されているリストボックスのアイテムを返します
        /// </summary>
        FileData _SelectedFile;
        /// <summary>
        /// SelectedFile has two paths: the setter raises a notification that OnPropertyChanged
        /// turns into SelectFile, which rebuilds the player. UpdateCurrentFileSelection writes
        /// _SelectedFile directly to avoid that rebuild.
        /// </summary>
        public FileData SelectedFile
        {
            get { return this._SelectedFile; }
            set
            {
                if (this._SelectedFile != value)
                {
                    this._SelectedFile = value;
                    this.RaisePropertyChanged("SelectedFile");
                    // Raised only when the value actually changes, so listeners of
                    // OnListItemSelected see each new selection exactly once, including null.
                    NotifyListItemSelected(value);
                }
            }
        }
        #endregion


        #region SelectedFolderPath プロパティ

        string _SelectedFolderPath;
        /// <summary>
        /// 選択したフォルダのパスを返します
        /// </summary>
        public string SelectedFolderPath
        {
            get { return this._SelectedFolderPath; }
            set
            {
                if (this._SelectedFolderPath != value)
                {
                    this._SelectedFolderPath = value;
                    this.RaisePropertyChanged("SelectedFolderPath");
                }
            }
        }
        #endregion


        #region PlayerViewModel プロパティ

        PlayerUserControlViewModel _PlayerViewModel;
        public PlayerUserControlViewModel PlayerViewModel
        {
            get { return this._PlayerViewModel; }
            // There is no equality check, so every assignment raises a change and replaces the
            // player view model.
            set
            {
                // The previous player view model is disposed before being replaced, so each
                // SelectRno or SelectFile call releases the player state of the file that was
                // showing.
                if (this._PlayerViewModel != null)
                    this._PlayerViewModel.Dispose();

                // A null value is replaced by an empty player view model with no files, so
                // bindings and the null checks elsewhere in this class see an object rather than
                // null.
                this._PlayerViewModel = value 
                    ?? new PlayerUserControlViewModel(null, false, false, null);
                this.RaisePropertyChanged("PlayerViewModel");
            }
        }
        #endregion


        #region MapViewModel プロパティ

        MapUserControlViewModel _MapViewModel;
        public MapUserControlViewModel MapViewModel
        {
            get { return this._MapViewModel; }
            set
            {
                // Like PlayerViewModel, a null value becomes an empty map view model, so
                // UpdateCurrentPosition and the zoom handlers can call it without a null check.
                this._MapViewModel = value ?? new MapUserControlViewModel(null, null);
                this.RaisePropertyChanged("MapViewModel");
            }
        }
        #endregion

        #region OnFolderSelected イベント

        #region OnFolderSelected プロパティ
        DelegateCommand<OpenFileDialogMessage> _OnFolderSelected;
        /// <summary>
        /// ファイルが選択された際のイベント
        /// </summary>
        public DelegateCommand<OpenFileDialogMessage> OnFolderSelected
        {
            get
            {
                if (_OnFolderSelected == null)
                {
                    // The command is created lazily on first access and then reused, the same
                    // pattern every command property in this class follows.
                    _OnFolderSelected = new DelegateCommand<OpenFileDialogMessage>((OpenFileDialogMessage m) =>
                    {
                        // A null message yields a null path, which LoadFolder treats as a
                        // cancelled selection and ignores.
                        LoadFolder(m?.ResultPath);
                    });
                }
                return _OnFolderSelected;
            }
        }
        #endregion
        #endregion


        #region OnRnoSelected イベント
        DelegateCommand<FileData> _OnRnoSelected;
        /// <summary>
        /// リストのヘッダー（グループ）が選択された際のイベント
        /// </summary>
        public DelegateCommand<FileData> OnRnoSelected
        {
            get
            {
                if (_OnRnoSelected == null)
                {
                    _OnRnoSelected = new DelegateCommand<FileData>((FileData m) =>
                    {
                        // A group header loads every file of that group into the player without
                        // starting playback; continuous play calls SelectRno with true instead.
                        SelectRno(m, false);

                    });
                }
                return _OnRnoSelected;
            }
        }
        #endregion


        /// <summary>
        /// PlayerViewModelからタイトルメッセージの取得
        /// </summary>
        private string getCurrentTitleText()
        {
            // Carries the title of the current player into the next player view model; it is null
            // when there is no player yet.
            return _PlayerViewModel?.Title;
        }

        /// <summary>
        /// フォルダーを開く
        /// </summary>
        void LoadFolder(string folderPath)
        {
            // A null or empty path comes from a cancelled dialog or a missing saved setting and
            // leaves the current list untouched.
            if (String.IsNullOrEmpty(folderPath))
            {
                return;
            }

            // These locals are assigned inside the progress action and read after the dialog
            // returns, so results and failures cross back through captured variables.
            List<FileData> files = null;
            Exception exception = null;
            List<string> errorMessages = null;

            // Playback is paused first so the player is not running while the folder is reloaded.
            if(_PlayerViewModel?.Player != null)
            {
                this._PlayerViewModel.Player?.pause();
            }

            var progressDialog = new ProgressDialog()
            {
                Message = Properties.Languages.ProgressDialogMessageFolderOpening,
                IsIndeterminate = true,
                IsCancelable = true,
                Owner = this.GetWindow<MainWindow>()
            };

            // The order inside the action matters: files are read first, then the database is
            // reinitialized and filled. A load failure therefore stops before the database is
            // reset.
            progressDialog.ShowDialogWithProgressAction((CancellationToken cToken) =>
            {
                try
                {
                    files = FileLoader.Load(folderPath, out errorMessages, cToken);
                    DBManager.InitDatabase();
                    DBManager.InsertFiles(files, cToken);
                }
                catch(OperationCanceledException ex)
                {
                   throw ex;
                }
                catch (Exception ex)
                {
                    // Any other failure is stored and reported after the dialog closes, so the
                    // error dialog is shown outside the progress action.
                    exception = ex;
                }
            });

            var exceptionOccurred = false;

            if (exception != null)
            {
                exceptionOccurred = true;
                var title = Properties.Languages.ErrorCommonTitle;
                var message = String.Empty;

                // Database and file errors get the load-failure text; anything else gets the
                // generic unexpected-error text, each with the exception appended.
                if (exception is DBException || exception is FileException)
                {
                    message = Properties.Languages.ErrorLoadFilesMessage + "\n\n" + exception;
                }
                else
                {
                    message = Properties.Languages.ErrorUnexpectedMessage + "\n\n" + exception;
                }
                ShowInformationDialog(title, message, MessageBoxImage.Error);
            }

            // The progress dialog keeps its own Exception, separate from the captured one, so both
            // error dialogs can appear for one load.
            if (progressDialog.Exception != null)
            {
                exceptionOccurred = true;
                var title = Properties.Languages.ErrorCommonTitle;
                var message = Properties.Languages.ErrorUnexpectedMessage + "\n\n" + progressDialog.Exception;
                ShowInformationDialog(title, message, MessageBoxImage.Error);
            }

            // DialogResult is a nullable bool and only an explicit false matches here, so a null
            // result continues with the loaded data.
            if (exceptionOccurred || progressDialog.DialogResult == false)
            {
                // On error or cancel the saved folder is cleared, so the next start opens the file
                // dialog instead of retrying this folder.
                UserSettings.SetLastSelectedFolderPath(null);
                // Setting null before reassigning forces change notifications even when
                // GetCategories(null) returns the same DefaultCategories instance.
                this.Categories = null;
                this.SelectedCategory = null;
                this.SelectedFile = null;
                this.Categories = GetCategories(null);
                // First() is always the "All" category, and selecting it triggers FetchFiles
                // through OnPropertyChanged.
                this.SelectedCategory = this.Categories?.First();
                _PlayerViewModel.ResetTitle();
                return;
            }

            // Files that FileLoader skipped are listed in one information dialog: a header line, a
            // blank line, then one message per line.
            if (errorMessages?.Count > 0)
            {
                var title = Properties.Languages.InformationCommonTitle;
                StringBuilder text = new StringBuilder();
                text.AppendLine(Properties.Languages.ErrorMessageSkippedFile);
                text.AppendLine("");
                foreach (var message in errorMessages)
                {
                    text.AppendLine(message);
                }
                ShowInformationDialog(title, text.ToString(), MessageBoxImage.Information);
            }
            _PlayerViewModel.ResetTitle();

            // A folder with no usable files shows a not-found error and does not save the path; a
            // folder with files becomes the last selected folder that OpenFileDialogIfNeeded
            // reopens.
            if (files.Count() == 0)
            {
                var title = Properties.Languages.ErrorCommonTitle;
                var message = Properties.Languages.ErrorMessageFileNotFound;

                ShowInformationDialog(title, message, MessageBoxImage.Error);

            }
            else
            {
                UserSettings.SetLastSelectedFolderPath(folderPath);
            }

            // Clearing all three properties first guarantees that the following assignments differ
            // from the current values and raise notifications.
            this.Categories = null;
            this.SelectedCategory = null;
            this.SelectedFile = null;

            // The category list is rebuilt from the files just loaded, so only categories that
            // have matching files are offered.
            this.Categories = GetCategories(files);
            // Selecting the first category, which is always "All", runs FetchFiles against the
            // newly filled database.
            SelectedCategory = this.Categories?.First();
        }

        /// <summary>
        /// 現在再生中のファイルを選択状態にする
        /// </summary>
        void UpdateCurrentFileSelection()
        {
            if(_PlayerViewModel == null)
            {
                return;
            }

            var player = _PlayerViewModel.Player;
            if (player != null)
            {
                // When the player moves to another file on its own, the matching row is looked up
                // by path in the visible list; a file outside the current filter leaves the
                // selection alone.
                var fileData = FindFileData(player.currentFilePath);
                if (fileData == null)
                {
                    return;
                }
                // The existing player and map view models are updated in place rather than
                // rebuilt, so playback continues.
                _PlayerViewModel.UpdateFileData(fileData);
                _MapViewModel.UpdateFileData(fileData);
                // Writing the backing field skips the setter, which would otherwise call
                // SelectFile and replace the running player. If the list box writes the same item
                // back through SelectedFile, the equality check stops it.
                _SelectedFile = fileData;
               var window = this.GetWindow<MainWindow>();
                window.FileListBox.SelectedItem = fileData;
            }
        }

        /// <summary>
        /// 現在の再生位置を選択状態にする
        /// </summary>
        void UpdateCurrentPosition()
        {
            if (_PlayerViewModel == null)
            {
                return;
            }

            var player = _PlayerViewModel.Player;
            // -1 marks "no player"; in that case the map is not updated.
            var pos = -1L;
            if (player != null)
            {
                pos = player.currentPositionInSegment;
            }

            if (_MapViewModel != null && pos != -1)
            {
                // Forwards the position within the current segment so the map can follow the
                // playback position.
                _MapViewModel.UpdateCurrentPosition(pos);
            }
        }

        /// <summary>
        /// マウスホイールの変更を反映させる
        /// </summary>
        void UpdateWheelEvent()
        {
            var wheel = _PlayerViewModel.Player.wheelEvent;

            // Only the sign of the wheel value matters: positive zooms the map in, negative zooms
            // out, and zero does nothing.
            if (wheel > 0)
            {
                _MapViewModel.IncrementZoom();
            }
            else if (wheel < 0)
            {
                _MapViewModel.DecrementZoom();
            }
        }

        void OnScreenRecordingStatus()
        {
            switch (_PlayerViewModel.Player.screenRecordingStatus)
            {
                case DActionPlayer.ScreenRecordingStatus.InProgressEncoding:
                    // ShowProgressDialog ignores calls while a dialog is open, so repeated
                    // InProgressEncoding notifications open only one dialog.
                    ShowProgressDialog(Properties.Languages.ProcessingEncoderMessage);
                    break;

                case DActionPlayer.ScreenRecordingStatus.Succeeded:
                    // The progress dialog is closed before the save dialog opens, which also
                    // re-enables the main window.
                    CloseProgressDialog();
                    OnScreenRecordingSucceeded();
                    break;

                case DActionPlayer.ScreenRecordingStatus.Failed:
                    var errorTitle = Properties.Languages.ErrorCommonTitle;
                    var errorMsg = Properties.Languages.ErrorMessageScreenRecordingFailed;
                    // The error is shown before the progress dialog is closed, so the main window
                    // stays disabled until the user dismisses the error.
                    ShowInformationDialog(errorTitle, errorMsg, MessageBoxImage.Error);
                    CloseProgressDialog();
                    break;

                case DActionPlayer.ScreenRecordingStatus.Canceled:
                    CloseProgressDialog();
                    break;

                default:
                    break;
            }
        }

        void OnScreenRecordingSucceeded()
        {
            var player = _PlayerViewModel.Player;

            // The recording already sits at the player's screenRecordingFilePath; this dialog only
            // chooses where to move it.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = Properties.Languages.ScreenCaptureSaveDialogMessage;
            dialog.FileName = "";
            dialog.DefaultExt = "mp4";
            dialog.Filter = "Video Files (.mp4)|*.mp4";

            var window = this.GetWindow<MainWindow>();
            // ShowDialog returns a nullable bool, and only true counts as a confirmed save.
            if (dialog.ShowDialog(window) == true)
            {
                try
                {
                    // An existing target is deleted first so that File.Move can take its name; the
                    // save dialog has already asked the user about overwriting.
                    if (File.Exists(dialog.FileName))
                    {
                        File.Delete(dialog.FileName);
                    }
                    File.Move(player.screenRecordingFilePath, dialog.FileName);
                    // The creation time is reset to now so the saved copy shows the time it was
                    // saved.
                    File.SetCreationTime(dialog.FileName, DateTime.Now);

                    ShowInformationDialog("", Properties.Languages.ScreenCaptureCompleted, MessageBoxImage.Information);

                    // Explorer is started with /select so the saved file is highlighted in its
                    // folder.
                    System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + dialog.FileName + "\"");

                }
                catch (Exception)
                {
                    // Any failure in the move, timestamp or Explorer steps shows the same generic
                    // file-operation error.
                    ShowInformationDialog("", Properties.Languages.ErrorMessageFileOperation, MessageBoxImage.Error);
                }
            }
            else
            {
                // If the user cancels the save dialog, the recording at screenRecordingFilePath is
                // deleted.
                File.Delete(player.screenRecordingFilePath);
            }
        }

        void OnScreenshotStatus()
        {
            var player = _PlayerViewModel.Player;
            var status = player.screenshotStatus;
            var path = player.screenshotFilePath;

            // NoOperation and InProgress are intermediate states and need no UI, so the handler
            // waits for a later notification.
            if (status == DActionPlayer.ScreenshotStatus.NoOperation
                || status == DActionPlayer.ScreenshotStatus.InProgress)
            {
                return;
            }

            // A failed capture shows an error and returns before any save dialog opens.
            if (status == DActionPlayer.ScreenshotStatus.Failed)
            {
                ShowInformationDialog(Properties.Languages.ErrorCommonTitle, Properties.Languages.ErrorMessageFailedScreenshot, MessageBoxImage.Error);
                return;
            }

            // Any other status is treated as a finished capture and goes through the same
            // save-move-reveal flow as screen recordings.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = Properties.Languages.ScreenshotSaveDialogMessage;
            dialog.FileName = "";
            dialog.DefaultExt = "png";
            dialog.Filter = "Image Files (.png)|*.png";

            var window = this.GetWindow<MainWindow>();
            if (dialog.ShowDialog(window) == true)
            {
                try
                {
                    if (File.Exists(dialog.FileName))
                    {
                        File.Delete(dialog.FileName);
                    }

                    // The screenshot is moved rather than copied, so it no longer exists at
                    // screenshotFilePath after a successful save.
                    File.Move(player.screenshotFilePath, dialog.FileName);
                    File.SetCreationTime(dialog.FileName, DateTime.Now);

                    ShowInformationDialog("", Properties.Languages.ScreenshotSuccess, MessageBoxImage.Information);
                    System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + dialog.FileName + "\"");

                }
                catch (Exception)
                {
                    ShowInformationDialog("", Properties.Languages.ErrorMessageFileOperation, MessageBoxImage.Error);
                }
            }
            else
            {
                // As with recordings, cancelling the save dialog deletes the captured file.
                File.Delete(player.screenshotFilePath);
            }
        }

        void OnEncodingProgress()
        {
            var player = _PlayerViewModel.Player;
            var progress = player.encodingProgress;
            // Progress arrives as a fraction; UpdateProgressDialog scales it to the 0–100 range of
            // the dialog.
            UpdateProgressDialog(progress);
        }

        #region OnWindowClosed イベント

        #region OnWindowClosed プロパティ

        DelegateCommand _OnWindowClosed;
        /// <summary>
        /// ウィンドウが閉じられた際のイベント
        /// </summary>
        public DelegateCommand OnWindowClosed
        {
            get
            {
                if (_OnWindowClosed == null)
                {
                    _OnWindowClosed = new DelegateCommand(() =>
                    {
                    
                    });
                }
                return _OnWindowClosed;
            }
        }
        #endregion

        #endregion


        #region OnSettingMenuMouseEntered イベント

        #region OnSettingMenuMouseEntered プロパティ

        DelegateCommand _OnSettingMenuMouseEntered;
        /// <summary>
        /// 設定メニューにてマウスポインターが重なってきた際のイベント
        /// </summary>
        public DelegateCommand OnSettingMenuMouseEntered
        {
            get
            {
                if (_OnSettingMenuMouseEntered == null)
                {
                    _OnSettingMenuMouseEntered = new DelegateCommand(() =>
                    {
                        // The sign-in state is checked whenever the pointer enters the settings
                        // menu, so YoutubeAccountMenuTitle reflects the current state before the
                        // account submenu opens.
                        YoutubeOAuthState = SNSUpLoader.checkYoutubeOAuthState();

                    });
                }
                return _OnSettingMenuMouseEntered;
            }
        }
        #endregion

        #endregion


        #region OnEditMenuOpened イベント
        #region OnEditMenuOpened プロパティ

        DelegateCommand _OnEditMenuOpened;
        /// <summary>
        /// 編集メニューがオープンした際のイベント
        /// </summary>
        public DelegateCommand OnEditMenuOpened
        {
            get
            {
                if (_OnEditMenuOpened == null)
                {
                    _OnEditMenuOpened = new DelegateCommand(() =>
                    {
                        // IsEnableDeleteFIle is computed from player state and raises nothing on
                        // its own, so the menu has to ask for a fresh value each time it opens.
                        this.RaisePropertyChanged("IsEnableDeleteFIle");
                    });
                }
                return _OnEditMenuOpened;
            }
        }
        #endregion

        #endregion


        #region OnDisplayMenuOpened イベント

        #region OnDisplayMenuOpened プロパティ

        DelegateCommand _OnDisplayMenuOpened;
        /// <summary>
        /// 表示設定メニューがオープンした際のイベント
        /// </summary>
        public DelegateCommand OnDisplayMenuOpened
        {
            get
            {
                if (_OnDisplayMenuOpened == null)
                {
                    _OnDisplayMenuOpened = new DelegateCommand(() =>
                    {
                        // Same reason as the edit menu: IsEnableDisplaySetting depends on whether
                        // the player is playing at the moment the menu opens.
                        this.RaisePropertyChanged("IsEnableDisplaySetting");
                    });
                }
                return _OnDisplayMenuOpened;
            }
        }
        #endregion

        #endregion


        #region OnDisplayDateFormatMenuOpened イベント

        #region OnDisplayDateFormatMenuOpened プロパティ

        DelegateCommand _OnDisplayDateFormatMenuOpened;
        /// <summary>
        /// 日付書式設定メニューがオープンした際のイベント
        /// </summary>
        public DelegateCommand OnDisplayDateFormatMenuOpened
        {
            get
            {
                if (_OnDisplayDateFormatMenuOpened == null)
                {
                    _OnDisplayDateFormatMenuOpened = new DelegateCommand(() =>
                    {
                        // Both items are refreshed so the check mark follows the current setting
                        // whichever one was chosen last.
                        this.RaisePropertyChanged("IsDisplayDateFormatYmdChecked");
                        this.RaisePropertyChanged("IsDisplayDateFormatMdyChecked");

                    });
                }
                return _OnDisplayDateFormatMenuOpened;
            }
        }
        #endregion

        #endregion


        #region OnDisplayRootFolderMenuOpened イベント

        #region OnDisplayRootFolderMenuOpened プロパティ

        DelegateCommand _OnDisplayRootFolderMenuOpened;
        /// <summary>
        /// ルートフォルダ表示設定メニューがオープンした際のイベント
        /// </summary>
        public DelegateCommand OnDisplayRootFolderMenuOpened
        {
            get
            {
                if (_OnDisplayRootFolderMenuOpened == null)
                {
                    _OnDisplayRootFolderMenuOpened = new DelegateCommand(() =>
                    {
                        // Both root folder items are re-read from UserSettings so exactly the
                        // stored choice is shown as checked.
                        this.RaisePropertyChanged("IsDisplayRootFolderDesktopChecked");
                        this.RaisePropertyChanged("IsDisplayRootFolderMyComputerChecked");

                    });
                }
                return _OnDisplayRootFolderMenuOpened;
            }
        }
        #endregion

        #endregion

        #region OnDisplaySpeedFormatMenuOpened イベント

        #region OnDisplaySpeedFormatMenuOpened プロパティ

        DelegateCommand _OnDisplaySpeedFormatMenuOpened;
        /// <summary>
        /// 速度単位設定メニューがオープンした際のイベント
        /// </summary>
        public DelegateCommand OnDisplaySpeedFormatMenuOpened
        {
            get
            {
                if (_OnDisplaySpeedFormatMenuOpened == null)
                {
                    _OnDisplaySpeedFormatMenuOpened = new DelegateCommand(() =>
                    {
                        // Both speed unit items are refreshed together, like the date format pair.
                        this.RaisePropertyChanged("IsDisplaySpeedFormatKphChecked");
                        this.RaisePropertyChanged("IsDisplaySpeedFormatMphChecked");

                    });
                }
                return _OnDisplaySpeedFormatMenuOpened;
            }
        }
        #endregion

        #endregion


        #region OnAccountSettingMenuOpened イベント

        #region OnAccountSettingMenuOpened プロパティ

        DelegateCommand _OnAccountSettingMenuOpened;
        /// <summary>
        /// アカウント設定メニューがオープンした際のイベント
        /// </summary>
        public DelegateCommand OnAccountSettingMenuOpened
        {
            get
            {
                if (_OnAccountSettingMenuOpened == null)
                {
                    _OnAccountSettingMenuOpened = new DelegateCommand(() =>
                    {
                        // The title is derived from settings and YoutubeOAuthState, so it is
                        // re-read when the account menu opens.
                        this.RaisePropertyChanged("YoutubeAccountMenuTitle");
                    });
                }
                return _OnAccountSettingMenuOpened;
            }
        }
        #endregion

        #endregion


        #region IsDisplayDateFormatYmdChecked プロパティ

        // Displayメニューの表示日付書式：yyyy/mm/dd
        public bool IsDisplayDateFormatYmdChecked
        {
            // The getter reads the stored setting, so this item and the Mdy item always reflect
            // the same single value.
            get { return UserSettings.GetDisplayDateFormat() == DisplayDateFormatType.DisplayDateFormatYmd; }
            set
            {
                // The assigned value is not read: any set selects the Ymd format, and then the
                // list is rebuilt to show dates in it.
                UserSettings.SetDisplayDateFormat(DisplayDateFormatType.DisplayDateFormatYmd);
                DisplayDateFormatChanged();
            }
        }
        #endregion

        #region IsDisplayDateFormatMdyChecked プロパティ

        // Displayメニューの表示日付書式：mm/dd/yyyy
        public bool IsDisplayDateFormatMdyChecked
        {
            get { return UserSettings.GetDisplayDateFormat() == DisplayDateFormatType.DisplayDateFormatMdy; }
            set
            {
                // Any assignment selects Mdy; DisplayDateFormatChanged then raises its event and
                // refreshes the list.
                UserSettings.SetDisplayDateFormat(DisplayDateFormatType.DisplayDateFormatMdy);
                DisplayDateFormatChanged();
            }
        }
        #endregion


        #region IsDisplayRootFolderDesktopChecked プロパティ

        // Displayメニューのルートフォルダ：Desktop
        public bool IsDisplayRootFolderDesktopChecked
        {
            // Compares the stored int flag with the DESKTOP enum value.
            get { return UserSettings.GetRootFolderShowFlg() == (int)DisplayRootFolder.DESKTOP; }
            set
            {
                // Only the setting is stored; unlike the date and speed items, no change event is
                // raised here.
                UserSettings.SetRootFolderShowFlg((int)DisplayRootFolder.DESKTOP);
            }
        }
        #endregion

        #region IsDisplayRootFolderMyComputerChecked プロパティ

        // Displayメニューのルートフォルダ：MyComputer
        public bool IsDisplayRootFolderMyComputerChecked
        {
            get { return UserSettings.GetRootFolderShowFlg() == (int)DisplayRootFolder.MYCOMPUTER; }
            set
            {
                UserSettings.SetRootFolderShowFlg((int)DisplayRootFolder.MYCOMPUTER);
            }
        }
        #endregion


        #region IsDisplaySpeedFormatKphChecked プロパティ

        // Displayメニューの速度単位：km/h
        public bool IsDisplaySpeedFormatKphChecked
        {
            get { return UserSettings.GetDisplaySpeedFormat() == DisplaySpeedFormatType.DisplaySpeedFormatKph; }
            set
            {
                // Any assignment selects km/h, and DisplaySpeedFormatChanged tells listeners to
                // redraw speeds.
                UserSettings.SetDisplaySpeedFormat(DisplaySpeedFormatType.DisplaySpeedFormatKph);
                DisplaySpeedFormatChanged();
            }
        }
        #endregion

        #region IsDisplaySpeedFormatMphChecked プロパティ

        // Displayメニューの速度単位：mph
        public bool IsDisplaySpeedFormatMphChecked
        {
            get { return UserSettings.GetDisplaySpeedFormat() == DisplaySpeedFormatType.DisplaySpeedFormatMph; }
            set
            {
                // Any assignment selects mph, and listeners of OnDisplaySpeedFormatChanged are
                // told to redraw.
                UserSettings.SetDisplaySpeedFormat(DisplaySpeedFormatType.DisplaySpeedFormatMph);
                DisplaySpeedFormatChanged();
            }
        }
        #endregion


        #region IsEnableDeleteFIle プロパティ

        // Editメニューのファイル削除が有効かどうか
        public bool IsEnableDeleteFIle
        {
            get
            {
                // The null-conditional chain yields a nullable bool, which is null when there is
                // no player view model or player; deleting is then disabled.
                if (PlayerViewModel?.Player?.isPlaying != null)
                {
                    // Deleting is allowed only while the player exists and is not playing.
                    return PlayerViewModel.Player.isPlaying == false;
                }
                return false;
            }
        }
        #endregion


        #region IsEnableDisplaySetting プロパティ

        // Displayメニューの表示設定が有効かどうか
        public bool IsEnableDisplaySetting
        {
            get
            {
                // Same rule as IsEnableDeleteFIle: display settings can be changed only when a
                // player exists and is stopped.
                if (PlayerViewModel?.Player?.isPlaying != null)
                {
                    return PlayerViewModel.Player.isPlaying == false;
                }
                return false;
            }
        }
        #endregion

        #region YoutubeOAuthState プロパティ

        // Youtube認証フラグ
        bool _YoutubeOAuthState;
        public bool YoutubeOAuthState
        {
            get { return _YoutubeOAuthState; }

            set
            {
                // There is no equality check, so every hover re-check raises a change even when
                // the state is unchanged.
                _YoutubeOAuthState = value;
                this.RaisePropertyChanged("YoutubeOAuthState");
            }
        }
        #endregion


        #region YoutubeAccountMenuTitle プロパティ

        // Youtubeアカウントメニュータイトル
        public string YoutubeAccountMenuTitle
        {
            get
            {
                var title = Properties.Languages.MenuYoutubeSignIn;
                var showAccountName = Properties.Settings.Default.YoutubeAccountName;
                // The sign-out text with the account name appears only when a name is stored and
                // the sign-in check succeeded; otherwise the sign-in text is shown.
                if (!string.IsNullOrEmpty(showAccountName) && YoutubeOAuthState)
                {
                    title = string.Format(Properties.Languages.MenuYoutubeSignOut, showAccountName);
                }

                return title;
            }
        }
        #endregion


        #region バージョンチェック 

        /// <summary>
        /// ロード完了イベント
        /// </summary>
        public DelegateCommand OnContentRendered
        {
            get
            {
                if (_OnContentRendered == null)
                {
                    _OnContentRendered = new DelegateCommand(() =>
                    {
                        // A nonzero result from the native player service startup is treated as
                        // fatal: a stop message is shown and the process exits.
                        if (PlayerNative.DActionPlayerServiceStartup() != 0)
                        {
                            //エラーメッセージ出して終了
                            var errorMessage = Properties.Languages.ErrorMessageAppStartupFailed;
                            ShowInformationDialog(String.Empty, errorMessage, MessageBoxImage.Stop);
                            Environment.Exit(0);
                        }

                        // 画面サイズ(最低サイズに合わせる）
                        if (!CommonUtil.CheckScreenSize())
                        {
                            //エラーメッセージ出して終了
                            var errorMessage = string.Format(
                                Properties.Languages.ErrorMessageDisplayResolution,
                                Properties.Settings.Default.MainWindowWidthWide,
                                Properties.Settings.Default.MainWindowHeight);

                            ShowInformationDialog(String.Empty, errorMessage, MessageBoxImage.Stop);
                            Environment.Exit(0);
                        }

                        // The version check runs only after both startup checks pass; its outcome
                        // comes back through OnGetVersionInfoCompleted.
                        CheckVersionInfo();
                    });
                }
                return _OnContentRendered;
            }
        }

        /// <summary>
        /// バージョン取得完了イベント
        /// </summary>
        public DelegateCommand<bool> OnGetVersionInfoCompleted
        {
            get
            {
                if (_OnGetVersionInfoCompleted == null)
                {
                    _OnGetVersionInfoCompleted = new DelegateCommand<bool>((bool result) =>
                    {
                        // True opens the version dialog and defers player creation to
                        // OnVersionInfoClosed; false goes straight on. Either way the player is
                        // created before any folder is loaded.
                        if (result == true)
                        {
                            OpenVersionUpDialog();
                        }
                        else
                        {
                            // The player is created before OpenFileDialogIfNeeded because
                            // LoadFolder pauses the player and resets its title.
                            CreatePlayerInstance();
                            OpenFileDialogIfNeeded();
                        }
                    });
                }
                return _OnGetVersionInfoCompleted;
            }
        }

        /// <summary>
        /// バージョン案内ダイアログクローズイベント
        /// </summary>
        public DelegateCommand OnVersionInfoClosed
        {
            get
            {
                if (_OnVersionInfoClosed == null)
                {
                    _OnVersionInfoClosed = new DelegateCommand(() =>
                    {
                        // Closing the version dialog resumes the same startup sequence as the
                        // no-update path.
                        CreatePlayerInstance();
                        OpenFileDialogIfNeeded();
                    });
                }
                return _OnVersionInfoClosed;
            }
        }
        #endregion


        #region 削除ショートカットキー 

        /// <summary>
        /// 削除ショートカット
        /// </summary>
        public DelegateCommand OnDeleteFileShortCutPressed
        {
            get
            {
                if (_OnDeleteFileShortCutPressed == null)
                {
                    _OnDeleteFileShortCutPressed = new DelegateCommand(() =>
                    {
                        // The shortcut is only forwarded as an event; the subscriber of
                        // OnDeleteFileShortCut decides what is deleted.
                        NotifyDeleteFileShortCut();
                    });
                }
                return _OnDeleteFileShortCutPressed;
            }
        }
        #endregion


        /// <summary>
        /// エンコード用ProgressDialog
        /// </summary>
        private ProgressDialog pEncodingProgressDialog = null;
        
        /// <summary>
        /// 指定文言のProgressDialogを表示
        /// </summary>
        private void ShowProgressDialog(string message)
        {
            // Only one encoding dialog exists at a time, and later calls are ignored until
            // CloseProgressDialog clears the field.
            if (pEncodingProgressDialog != null)
            {
                return;
            }

            MainWindow mainWindow = this.GetWindow<MainWindow>();
            if (mainWindow != null)
            {
                // The dialog is shown modeless with Show, so the main window is disabled by hand
                // to block input until CloseProgressDialog enables it again.
                mainWindow.IsEnabled = false;
                pEncodingProgressDialog = new ProgressDialog()
                {
                    Minimum = 0,
                    Maximum = 100,
                    IsIndeterminate = false,
                    IsCancelable = true,
                    Owner = mainWindow,
                    Message = message
                };
                // Cancelling the dialog cancels the recording in the player.
                pEncodingProgressDialog.ProgressDialogCanceled += this.OnProgressDialogCanceled;
                pEncodingProgressDialog.Show();
            }
        }

        /// <summary>
        /// ProgressDialogを閉じる
        /// </summary>
        private void CloseProgressDialog()
        {
            if (pEncodingProgressDialog != null)
            {
                // ForceClose is used because the dialog is cancelable and its normal close path
                // may differ.
                pEncodingProgressDialog.ForceClose();
                MainWindow mainWindow = this.GetWindow<MainWindow>();
                if (mainWindow != null)
                {
                    mainWindow.IsEnabled = true;
                }
            }
            // The field is cleared in every case, so the next ShowProgressDialog call can open a
            // new dialog.
            pEncodingProgressDialog = null;
        }

        /// <summary>
        /// 進捗表示を更新
        /// </summary>
        private void UpdateProgressDialog(float progress)
        {
            if (pEncodingProgressDialog != null)
            {
                // The cast truncates; for example, a progress of 0.376 shows as 37 and 0.999 as
                // 99.
                pEncodingProgressDialog.Value = (int)(progress * 100);
            }
        }

        /// <summary>
        /// ProgressDialogのキャンセルイベント
        /// </summary>
        private void OnProgressDialogCanceled(object sender, EventArgs e)
        {
            // Only the recording is cancelled; the status change that follows arrives through
            // OnPlayerPropertyChanged.
            this._PlayerViewModel.Player.cancelRecording();
        }

        /// <summary>
        /// Playerのプロパティに変更があった時
        /// </summary>
        protected void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The names must match exactly what the player raises. Two use plain member names, and
            // four carry a "Player." prefix with different casing. Names not listed are ignored.
            switch (e.PropertyName)
            {
                // A file change on the player side moves the list selection without rebuilding the
                // player.
                case "currentFilePath": UpdateCurrentFileSelection(); break;
                case "currentPosition": UpdateCurrentPosition(); break;
                case "Player.WheelEvent": UpdateWheelEvent(); break;
                case "Player.ScreenRecordingStatus": OnScreenRecordingStatus(); break;
                case "Player.EncodingProgress": OnEncodingProgress(); break;
                case "Player.ScreenshotStatus": OnScreenshotStatus(); break;
            }
        }

        /// <summary>
        /// 画面割り当て時のPropertyChanged
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The base handler runs first, then the selection rules of this class.
            base.OnPropertyChanged(sender, e);
            var viewModel = (sender as MainWindowViewModel);
            switch (e.PropertyName)
            {
                // The count is nullable, so null Categories yields 0; for example, a folder
                // producing "All", "General" and "Picture" gives 3 × 34 = 102.
                case "Categories": CategoryListHeight = viewModel.Categories?.Count() * CategoryCellHeight ?? 0; break;
                // Files are fetched before OnCategoryChanged fires, so listeners see the list of
                // the new category.
                case "SelectedCategory": FetchFiles(viewModel.SelectedCategory); NotifyCategoryChanged(); break;
                // Choosing a file from the list builds a single-file player that does not start
                // playing on its own.
                case "SelectedFile": SelectFile(viewModel.SelectedFile, false); break;
            }
        }


        #region バージョンチェック イベント

        public event EventHandler<EventArgs> OnCheckVersionInfo;
        /// <summary>
        /// アプリバージョンの取得
        /// </summary>
        public void CheckVersionInfo()
        {
            // Raises an event for the view; this method itself does not fetch any version data.
            OnCheckVersionInfo?.Invoke(this, new EventArgs());
        }


        public event EventHandler<EventArgs> OnOpenVersionUpDialog;
        /// <summary>
        /// バージョン案内ダイアログを開く
        /// </summary>
        public void OpenVersionUpDialog()
        {
            OnOpenVersionUpDialog?.Invoke(this, new EventArgs());
        }
        #endregion


        /// <summary>
        /// ファイルの選択ダイアログを必要に応じて開きます
        /// </summary>
        public void OpenFileDialogIfNeeded()
        {
            // The saved path is reused only while the directory still exists; otherwise the view
            // is asked to show a folder dialog.
            string lastSelectedFolderPath = UserSettings.GetLastSelectedFolderPath();
            if (!String.IsNullOrEmpty(lastSelectedFolderPath) && Directory.Exists(lastSelectedFolderPath))
            {
                // LoadFolder keeps this path saved only when files are found and clears it after a
                // failure or cancel.
                LoadFolder(lastSelectedFolderPath);
                return;
            }
            OnOpenFileDialog?.Invoke(this, new EventArgs());
        }
        public event EventHandler<EventArgs> OnOpenFileDialog;
        // ファイルリストの選択を変更
        public event EventHandler<ListBoxItemChangeEventArgs> OnListItemSelected;
        public void NotifyListItemSelected(FileData data)
        {
            var args = new ListBoxItemChangeEventArgs();
            args.data = data;
            // The event carries the selected FileData, which may be null when the selection is
            // cleared.
            OnListItemSelected?.Invoke(this, args);
        }

        // ファイルリストの選択（グループ）を変更
        public event EventHandler<ListBoxItemChangeEventArgs> OnListHeaderSelected;
        public void NotifyListHeaderSelected(FileData data)
        {
            var args = new ListBoxItemChangeEventArgs();
            args.data = data;
            // Raised at the end of SelectRno, after the new player and map view models are in
            // place.
            OnListHeaderSelected?.Invoke(this, args);
        }

        // 絞り込みカテゴリ変更
        public event EventHandler<EventArgs> OnCategoryChanged;
        public void NotifyCategoryChanged()
        {
            OnCategoryChanged?.Invoke(this, new EventArgs());
        }

        // ファイルリストが変更された
        public event EventHandler<EventArgs> OnListItemChanged;
        public void NotifyListItemChanged()
        {
            OnListItemChanged?.Invoke(this, new EventArgs());
        }

        // 表示日付書式が変更された
        public event EventHandler<EventArgs> OnDisplayDateFormatChanged;
        public void DisplayDateFormatChanged()
        {
            // Listeners are notified first, then a new collection built from _AllFiles is assigned
            // so the Files setter sees a different reference and the list re-renders with the new
            // date format.
            OnDisplayDateFormatChanged?.Invoke(this, new EventArgs());
            //日付書式が変更された時は強制的にリストを更新する
            this.Files = this._AllFiles == null ? null : new ObservableCollection<FileData>(this._AllFiles);
        }

        // 表示速度変更
        public event EventHandler<EventArgs> OnDisplaySpeedFormatChanged;
        public void DisplaySpeedFormatChanged()
        {
            OnDisplaySpeedFormatChanged?.Invoke(this, new EventArgs());
        }

        // 削除ショートカット
        public event EventHandler<EventArgs> OnDeleteFileShortCut;
        public void NotifyDeleteFileShortCut()
        {
            OnDeleteFileShortCut?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// プレイヤーインスタンスを生成
        /// </summary>
        public void CreatePlayerInstance()
        {
            var window = this.GetWindow<MainWindow>();
            // The view's player control receives this view model's player property handler and
            // this instance as the playback delegate, which connects OnPlayerPropertyChanged and
            // ShouldCompleteThePlayback.
            window.PlayerUserControl.CreatePlayerInstance(this.OnPlayerPropertyChanged, this);
        }

        /// <summary>
        /// リストデータからカテゴリを取得します
        /// </summary>
        public ObservableCollection<Category> GetCategories(List<FileData> files)
        {
            // With no files, the shared DefaultCategories instance, holding only "All", is
            // returned.
            if (files == null || files.Count() == 0)
            {
                return DefaultCategories;
            }
            // Movie categories are keyed by RecType and by parking versus non-parking. Every
            // non-parking mode collapses to NONE so that it joins the templates whose Mode is
            // CameraMode.NONE. Only movie rows with a RecType are counted.
            var distinct = files
                .Where(x => x.RecType != (int)RecType.NONE && x.FileType == (int)FileType.MOVIE)
                .OrderBy(x => x.RecType)
                .Select(x => new { RecType = x.RecType, CameraMode = x.CameraMode == (int)CameraMode.PARKING ? (int)CameraMode.PARKING : (int)CameraMode.NONE })
                .Distinct();

            // Pictures have no record type, so their presence is checked separately and adds a
            // single picture category.
            var picture = files
                .Where(x => x.FileType == (int)FileType.PICTURE)
                .Select(x => x.FileType)
                .Distinct();

            // Both key selectors build anonymous types with the same names and types, Tag as
            // RecType and Mode as CameraMode, so Join can match them. Template order is kept. A
            // combination with no template, such as manual recording in parking mode, is dropped.
            var list = CategoryTemplates
                .Join(distinct, x => new { x.Tag, x.Mode }, y => new { Tag = (RecType)y.RecType, Mode = (CameraMode)y.CameraMode }, (x, y) => x)
                .ToList();

            // 「すべて」カテゴリの追加
            list.Insert(0, CategoryAll);

            // 「写真」カテゴリの追加
            if (picture.Count() > 0)
            {
                list.Add(CategoryPicture);
            }

            return new ObservableCollection<Category>(list);
        }

        /// <summary>
        /// 指定されたファイル以降の同一区間のファイルを取得する
        /// </summary>
        private List<FileData> GetFileSection(FileData fileData)
        {
            if (fileData == null)
            {
                return null;
            }

            if ((_Files?.Count ?? 0) == 0 || String.IsNullOrEmpty(fileData?.RecDateForSort) || String.IsNullOrEmpty(fileData?.RecTimeForSort))
            {
                return new List<FileData>() { fileData };
            }

            return
                (from a in
                    (from a in _Files
                     where a.FileType == fileData.FileType
                         && a.RecType == fileData.RecType
                         && a.RecDateForSort?.Equals(fileData.RecDateForSort) == true
                         && a.RecTimeForSort?.CompareTo(fileData.RecTimeForSort) >= 0
                     select a).ToList()
                 orderby a.RecDateForSort descending, a.FileType, a.RecType, a.RecTimeForSort, a.FileName
                 select a).ToList();
        }

        /// <summary>
        /// 指定されたファイル以降の同一日付のファイルを取得する(タイプ区別なし)
        /// </summary>
        private List<FileData> GetFileSectionAllType(FileData fileData)
        {
            if (fileData == null)
            {
                return null;
            }

            if ((_Files?.Count ?? 0) == 0 || String.IsNullOrEmpty(fileData?.RecDateForSort) || String.IsNullOrEmpty(fileData?.RecTimeForSort))
            {
                return new List<FileData>() { fileData };
            }

            var allList =
                (from a in _Files
                 where a.RecDateForSort?.Equals(fileData.RecDateForSort) == true
                 orderby a.FileType, a.RecType, a.RecTimeForSort, a.FileName
                 select a).ToList();

            int selectedIndex = allList.IndexOf(fileData);
            return allList.GetRange(selectedIndex, allList.Count() - selectedIndex);
        }

        /// <summary>
        /// Rnoごとのクラスタ
        /// </summary>
        private List<FileData> GetGroupingFiles()
        {
            if (_AllFiles == null || _AllFiles.Count == 0)
            {
                return null;
            }
            var groupHeads = (from a in _AllFiles
                              where a.FileType == (int)FileType.MOVIE
                              orderby a.RecTimeForSort
                              group a by a.RNONumber into x
                              select x.First()).ToList();

            var pictures = (from a in _AllFiles
                            where a.FileType == (int)FileType.PICTURE
                            select a).ToList();

            return groupHeads.Concat(pictures).ToList();
        }
        #region FileData関連メソッド

        /// <summary>
        /// 指定のファイルパスからリストのFileDataを検索します
        /// </summary>
        private FileData FindFileData(string filePath)
        {
            // The search covers only the rows currently shown, so a file filtered out by the
            // category is not found.
            if (this._Files == null)
            {
                return null;
            }

            foreach (var file in this._Files)
            {
                // Returns the first row whose path compares equal; null when nothing matches.
                if (file.FilePath.CompareTo(filePath) == 0)
                {
                    return file;
                }
            }
            return null;
        }

        /// <summary>
        /// 動画の削除
        /// </summary>
        /// <param name="files">削除対象</param>
        public void DeleteFiles(List<FileData> files)
        {
            // Deletion cannot be cancelled, so a batch always runs to the end.
            var progressDialog = new ProgressDialog()
            {
                Message = Properties.Languages.ProgressDialogMessageDeleteFiles,
                IsIndeterminate = false,
                IsCancelable = false,
                Owner = this.GetWindow<MainWindow>()
            };

            List<String> errorFiles = new List<String>();
            bool hasError = false;

            progressDialog.ShowDialogWithProgressAction((CancellationToken cToken) =>
            {
                foreach (var file in files)
                {
                    //再生中かどうかをチェック
                    if (this.SelectedFile == file)
                    {
                        _PlayerViewModel.Player.clearPlayList();
                    }
                    // The |= keeps hasError true once any file fails, even when later files
                    // succeed.
                    hasError |= !DeleteFileData(file, errorFiles);
                }
            });

            // Only files that could not be removed from disk are named here; a database failure
            // sets hasError without adding a name.
            if (errorFiles.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(Properties.Languages.ErrorMessageDeleteFile);
                foreach (var msg in errorFiles)
                {
                    sb.AppendLine(msg);
                }
                var title = Properties.Languages.InformationCommonTitle;
                ShowInformationDialog(title, sb.ToString(), MessageBoxImage.Information);
            }

            // After any failure, disk and database may disagree, so the whole last folder is
            // reloaded, which rebuilds the database from disk.
            if (hasError)
            {
                //削除に失敗した場合はフォルダ再読み込み
                var path = UserSettings.GetLastSelectedFolderPath();
                this.LoadFolder(path);
            }
            else
            {
                // After a clean run, the current category is queried again so the deleted rows
                // disappear.
                var category = this.SelectedCategory;
                FetchFiles(category);
            }
        }

        /// <summary>
        /// データベースとファイルからデータの削除
        /// </summary>
        private bool DeleteFileData(FileData fileData, List<String> errorFiles)
        {
            // The main file is deleted first, then the front file; the first failure records that
            // file name and stops before the database row is touched.
            if (!DeleteFile(fileData.FilePath))
            {
                errorFiles.Add(fileData.FileName);
                return false;
            }
            if (!DeleteFile(fileData.FrontFilePath))
            {
                errorFiles.Add(fileData.FrontFileName);
                return false;
            }
            var dumpPath = fileData.FilePath;
            // The last four characters are compared case-sensitively, so for example "A.MOV" also
            // removes "A.LOG", but a ".mov" path does not. The result of deleting the log is
            // ignored.
            var extension = dumpPath.Substring(dumpPath.Length - 4);
            if (extension == ".MOV")
            {
                var dumpLogPath = dumpPath.Substring(0, dumpPath.Length - 4) + ".LOG";
                if (File.Exists(dumpLogPath))
                {
                    DeleteFile(dumpLogPath);
                }
            }

            try
            {
                // The row is removed only after its files are gone; a false result or an exception
                // both count as failure.
                return DBManager.DeleteFiles(new List<int>() { fileData.Id });
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// ファイルの削除
        /// </summary>
        private bool DeleteFile(String path)
        {
            // A null path, such as a missing front file, counts as success.
            if (path == null)
            {
                return true;
            }
            FileInfo fileInfo = new FileInfo(path);
            try
            {
                // FileInfo.Delete does nothing for a file that does not exist, so a missing file
                // also counts as success; only exceptions such as a locked file or denied access
                // return false.
                fileInfo.Delete();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region IDActionPlayer

        public bool ShouldCompleteThePlayback()
        {
            // Returning true tells the player to stop; with continuous play turned off, every file
            // ends playback.
            if (Properties.Settings.Default.EnableContinuousPlay == false)
            {
                return true;
            }

            bool complete = true;
            ItemCollection items = this.GetWindow<MainWindow>().FileListBox.Items;
            int currentIndex = -1;
            FileData curFileData = null;
            FileData nextFileData = null;
            // The current item of the list box's item collection is the starting point, not
            // SelectedFile; without one, playback stops.
            curFileData = items.CurrentItem as FileData;
            if (curFileData == null)
            {
                return complete;
            }

            currentIndex = items.IndexOf(curFileData);
            if (currentIndex == -1)
            {
                return complete;
            }

            // Scans forward for the first movie recorded on the same date; pictures and other
            // dates in between are skipped, and a different date later in the list does not end
            // the scan.
            for (int i = currentIndex + 1; i < items.Count; i++)
            {
                FileData data = items[i] as FileData;
                //日付違いは除外
                if (data.RecDateForSort == curFileData.RecDateForSort && data.FileType == (int)FileType.MOVIE)
                {
                    nextFileData = data;
                    break;
                }
            }
            if (nextFileData == null)
            {
                return complete;
            }

            // Returning false means this view model has taken over playback by loading the next
            // item.
            complete = false;
            if (nextFileData.RNONumber != curFileData.RNONumber)
            {
                // Example: after a movie of group 5, the next same-date movie belongs to group 6,
                // so the whole of group 6 is loaded with autoplay; a movie of group 5 would be
                // played alone with SelectFile.
                SelectRno(nextFileData, true);
            }
            else
            {
                SelectFile(nextFileData, true);

            }
            return complete;


        }
        #endregion

        #region Create

        /// <summary>
        /// プロパティからファイルリスト情報を生成する
        /// </summary>
        private void SelectRno(FileData fileData, bool playWhenOpened)
        {
            // The group is every row of _AllFiles with the same RNONumber and the same date, in
            // recording time order, so it is not limited by the category filter.
            var files = (from a in _AllFiles
                         where a.RNONumber == fileData.RNONumber && a.RecDateForSort == fileData.RecDateForSort
                         orderby a.RecTimeForSort
                         select a).ToList();
            // The second argument marks this player as holding a group, unlike the single-file
            // list built in SelectFile.
            var playerViewModel = new PlayerUserControlViewModel(files, true, playWhenOpened, getCurrentTitleText());
            // Assigning through the property disposes the previous player view model before the
            // new one takes its place.
            this.PlayerViewModel = playerViewModel;
            // The map receives the first file of the group plus every file of the group.
            var mapViewmodel = new MapUserControlViewModel(files[0], files.ToArray());
            this.MapViewModel = mapViewmodel;

            // The header event fires after the new player and map are in place.
            NotifyListHeaderSelected(fileData);
        }

        private void SelectFile(FileData fileData, bool playWhenOpened)
        {
            var files = new List<FileData>() { fileData };
            // A one-file list with the group flag false; playback starts at once only when called
            // from continuous play.
            var playerViewModel = new PlayerUserControlViewModel(files, false, playWhenOpened, getCurrentTitleText());
            this.PlayerViewModel = playerViewModel;
            // The map gets only this file, with no other files of its group.
            var mapViewmodel = new MapUserControlViewModel(fileData, null);
            this.MapViewModel = mapViewmodel;
        }

        public MainWindowViewModel()
        {
            // The database is initialized before any property change can trigger FetchFiles.
            DBManager.InitDatabase();
            // The backing fields start as null, so these setters see no change and raise nothing;
            // the explicit RaisePropertyChanged calls send the notifications anyway.
            this.SelectedCategory = null;
            this.RaisePropertyChanged("SelectedCategory");
            this.SelectedFile = null;
            this.RaisePropertyChanged("SelectedFile");
            // Categories does change from null here, so its notification fires and the list height
            // becomes 1 × 34 = 34 for the single "All" entry.
            this.Categories = DefaultCategories;
            this.Files = null;
            this.RaisePropertyChanged("Files");
            YouTubeUpLoader.Init();
            UserSettings.SetAppVersionChangedFlg();
            
        }
        #endregion
    }
}
