/*
 * Hosts the native player window inside this control and connects it to a
 * PlayerUserControlViewModel. A caller first creates the shared DActionPlayer with
 * CreatePlayerInstance, which places the player's window in WindowHostElement; until then
 * DataContext changes only unsubscribe the old view model. Each later DataContext change resets
 * the player, opens the view model's file (a front movie is hidden instead), hands the view model
 * the player and subscribes to its IsRecording changes. Those changes set the seek bar thumb's
 * opacity through the ThumbOpacity resource. Full screen moves the player window to a
 * FullScreenPlayerWindow and takes it back on close, and closing the owning window finalizes the
 * player.
 */
using QuaroTia.Common;
using QuaroTia.Player;
using QuaroTia.ViewModels.UserControls;
using QuickConverter;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;
using FileType = QuaroTia.Player.FileType;
// プレイヤー部
namespace QuaroTia.Views.UserControls
{
    public partial class PlayerUserControl : UserControl
    {
        /// <summary>
        /// The shared DActionPlayer; null until CreatePlayerInstance and again after the parent
        /// window closes, and the size and context handlers return early while it is null.
        /// </summary>
        private DActionPlayer Player;
        /// <summary>
        /// The seek bar's thumb as found by GetThumb on load; stays null if none is found.
        /// </summary>
        private Thumb _thumb;
        /// <summary>
        /// The open full-screen window, or null; DataContextChanged passes new contexts on to it.
        /// </summary>
        private FullScreenPlayerWindow FullScreenWindow;

        public PlayerUserControl()
        {
            // Registered with QuickConverter before InitializeComponent so the XAML's converter
            // expressions can use types from the System and System.Windows namespaces.
            EquationTokenizer.AddNamespace(typeof(object));
            EquationTokenizer.AddNamespace(typeof(Visibility));
            InitializeComponent();
            // Runs after InitializeComponent because it reads the image source set in XAML.
            FixImageSize();
        }       // constructor

        /// <summary>
        /// Null while the control isn't placed in a window.
        /// </summary>
        private Window ParentWindow => Window.GetWindow(this);

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded guarantees the control sits in a window, so ParentWindow is not null here.
            // Loaded fires again after a reload, so the handler is removed before it is added.
            ParentWindow.Closing -= ParentWindow_Closing;
            ParentWindow.Closing += ParentWindow_Closing;
            // Searched on Loaded because the seek bar's template parts, the thumb included, are in
            // the visual tree by then.
            this.GetThumb(SeekBar);
            // The thumb follows the ThumbOpacity resource, which recording changes.
            _thumb?.SetResourceReference(OpacityProperty, "ThumbOpacity");
        }       // LOAD

        private void FixImageSize()
        {
            // Rebuilds the image from the current source's URI, decoded 150 pixels wide; with only
            // the width set, the height follows the aspect ratio.
            BitmapImage icon = new BitmapImage();
            icon.BeginInit();
            ImageSource source = Youtube_img.Source;
            icon.UriSource = new Uri(source?.ToString() ?? "");
            icon.DecodePixelWidth = 150;
            icon.EndInit();
            Youtube_img.Source = icon;
        }   // 描画サイズを修正

        /// <summary>
        /// Returns false and changes nothing if a player already exists; the handler, delegate,
        /// format settings and window hosting are applied only when initialize succeeds.
        /// </summary>
        public bool CreatePlayerInstance(PropertyChangedEventHandler handler, DActionPlayer.PlaybackDelegate playbackDelegate)
        {
            if (Player != null)
                return false;

            double width = WindowHostElement.RenderSize.Width;
            double height = WindowHostElement.RenderSize.Height;
            // The starting rectangle is the parent window's left and top with the host element's
            // rendered size, truncated to integers.
            Int32Rect rect = new Int32Rect((int)ParentWindow.Left, (int)ParentWindow.Top, (int)width, (int)height);
            Player = DActionPlayer.SharedInstance();
            bool initialized = Player.initialize(ParentWindow, WindowHostElement, rect);
            if (initialized)
            {
                if (handler != null)
                    Player.PropertyChanged += handler;
                if (playbackDelegate != null)
                    Player.playbackDelegate = playbackDelegate;
                // Date and speed formats come from saved settings stored as integers and cast to
                // the player's enums.
                Player.UpdateDisplayDateFormatSettings((DisplayDateFormatType)Properties.Settings.Default.DisplayDateFormatType);
                Player.UpdateDisplaySpeedFormatSettings((DisplaySpeedFormatType)Properties.Settings.Default.DisplaySpeedFormatType);
                SetPlayerWindow();
            }
            return initialized;
        }       // プレイヤー 生成

        /// <summary>
        /// Also called when the full-screen window closes, to take the player window back into this
        /// control.
        /// </summary>
        public void SetPlayerWindow()
        {
            if (Player != null)
                WindowHostElement.Child = Player._classWin32;
        }       // プレイヤー セット

        private void ParentWindow_Closing(object sender, CancelEventArgs e)
        {
            // Finalizes only if no earlier handler cancelled the close and a player was created.
            // Setting Player to null makes later size and context events do nothing.
            if (!e.Cancel)
            {
                Player?.finalize();
                Player = null;
            }
        }       // プレイヤー 消去

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Repaints only while no file path is recorded; once a file, or a front movie's path,
            // is set, size changes trigger nothing.
            if ((Player == null) || (Player.currentFilePath != null))
                return;
            Player.RepaintDelay(100);
        }       // サイズ修正

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old view model is unsubscribed even without a player; the new one is subscribed
            // only further down, after its file is opened.
            if (e.OldValue is PlayerUserControlViewModel oldVm)
                oldVm.PropertyChanged -= Vm_PropertyChanged;
            if (Player == null)
                return;
            // Reset runs on every context change while a player exists, even when the new context
            // isn't a PlayerUserControlViewModel.
            Player.reset();
            if (!(DataContext is PlayerUserControlViewModel vm))
                return;
            string filePath = vm.FileData?.FilePath;
            // An empty path or a file not on disk hides the player, and the view model gets
            // neither the player nor a subscription.
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                Player.setVisibility(false);
            }
            else
            {
                // The view model gets the player before opening, so the seek bar's drag handlers
                // reach the same instance through it.
                vm.Player = Player;

                // The common file type number maps to the player's enum; anything but a movie or
                // picture opens as Unknown.
                FileType fileType = FileType.Unknown;
                if (vm.FileData.FileType == (int)Common.FileType.MOVIE)
                    fileType = FileType.Movie;
                else if (vm.FileData.FileType == (int)Common.FileType.PICTURE)
                    fileType = FileType.Photo;

                // A front video isn't opened. Recording the path still stops size-change repaints.
                if(vm.FileData.MovieType == (int)MovieType.Front)
                {
                    Player.setVisibility(false);
                    Player.currentFilePath = filePath;
                    return;
                }

                // PlayWhenOpened from the view model decides whether playback starts right after
                // opening.
                DActionPlayer.OpenResultCode openResultCode = Player.setFile(filePath, fileType, vm.PlayWhenOpened);
                // Opening refused during recording gets its own message; any other error gets the
                // generic one.
                if (openResultCode == DActionPlayer.OpenResultCode.InProcessRecording)
                {
                    ShowErrorMessage("録画中のため処理できません。");
                }
                else if (openResultCode != DActionPlayer.OpenResultCode.NoError)
                {
                    ShowErrorMessage(Properties.Languages.ErrorUnexpectedMessage);
                }
                // After any open attempt, successful or not, gamma is reset to 10 and the view
                // model is subscribed.
                vm.Gamma = 10;
                vm.PropertyChanged += Vm_PropertyChanged;
                if(FullScreenWindow != null)
                {
                    FullScreenWindow.DataContext = DataContext;
                }
            }
        }       // コンテキスト更新

        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsRecording changes are handled; every other property is ignored.
            if (e.PropertyName != "IsRecording")
            {
                return;
            }
            OnRecordingChanged(sender);
        }
        /// <summary>
        /// The seek bar is enabled only while the view model has a Player, so scrubbing always has
        /// one.
        /// </summary>
        private void Thumb_DragStarted(object sender, RoutedEventArgs e)
        {
            (DataContext as PlayerUserControlViewModel).Player.setScrub(true);
        }       // スクラブ開始

        /// <summary>
        /// Ends the scrub mode that DragStarted turned on.
        /// </summary>
        private void Thumb_DragCompleted(object sender, RoutedEventArgs e)
        {
            (DataContext as PlayerUserControlViewModel).Player.setScrub(false);
        }       // スクラブ終了

        private void ShowErrorMessage(string message)
        {
            // Shown over the owning window with an empty caption and the Hand (error) icon.
            MessageBox.Show(Window.GetWindow(this), message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
        }        // エラーメッセージ

        private void FullScreenButton_Click(object sender, RoutedEventArgs e)
        {
            // The player window is detached from this control's host before the same player is
            // passed to the full-screen window.
            WindowHostElement.Child = null;
            FullScreenPlayerWindow playerWindow = new FullScreenPlayerWindow(this.Player);
            playerWindow.DataContext = DataContext;
            playerWindow.Owner = Window.GetWindow(this);
            playerWindow.Show();
            // The Closed handler restores the player window here, and FullScreenWindow is kept so
            // a context change meanwhile reaches the full-screen window.
            playerWindow.Closed += FullScreenWindowClosed;
            FullScreenWindow = playerWindow;
        }       // フルスクリーンデバイス

        private void FullScreenWindowClosed(object sender, EventArgs args)
        {
            SetPlayerWindow();
            FullScreenWindow = null;
        }         // フルスクリーンデバイス終了

        private void OnRecordingChanged(object sender)
        {
            // Both the encoding and the recording states count as recording for the thumb.
            var screenRecordingStatus = Player.screenRecordingStatus;
            bool isRecording = screenRecordingStatus == DActionPlayer.ScreenRecordingStatus.InProgressEncoding || 
                screenRecordingStatus == DActionPlayer.ScreenRecordingStatus.InProgressRecording;
            UpdateSeekbarThumbOpacity(isRecording);
        }       // 録画中変更

        private void UpdateSeekbarThumbOpacity(bool isRecording)
        {
            // Replaced only if this control's own resources already hold a double; the thumb's
            // resource reference picks up the new value, 1.0 while recording and 0.75 otherwise.
            if (this.Resources["ThumbOpacity"] is double)
            {
                this.Resources["ThumbOpacity"] = isRecording ? 1.0 : 0.75;
            }
        }       // シークバーの透過度更新

        /// <summary>
        /// Depth-first search of the visual tree that stores the first Thumb in _thumb; a true
        /// result ends the search at every level, and an element without children returns false.
        /// </summary>
        private bool GetThumb(DependencyObject targetElement)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(targetElement);
            if (childrenCount == 0)
                return false;

            for (int i = 0; i < childrenCount; ++i)
            {
                DependencyObject child = VisualTreeHelper.GetChild(targetElement, i);
                if (child is Thumb)
                {
                    this._thumb = child as Thumb;
                    return true;
                }
                if (GetThumb(child))
                    return true;
            }
            return false;
        }           // サムを取得
    }                       // プレイヤー部
}           // namespace QuaroTia.Views.UserControls
