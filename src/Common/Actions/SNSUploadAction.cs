/*
 * Uploads the selected source files to YouTube when a XAML trigger fires. Invoke checks the
 * message, asks for title, description, size and privacy in a modal window, then starts OAuth.
 * OnOAuthCompleted starts the equirectangular transform into a temporary file and opens a modal
 * progress dialog. The transform's completion callback runs the uploader's ingection step and
 * starts the upload, whose events drive the same dialog. Per-run state lives in instance fields
 * that Invoke resets, callbacks do their UI work through the Dispatcher, and cancelling the dialog
 * stops both the transform and the upload.
 */
using QuaroTia.Models.MediaInfo;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Markup;
using QuaroTia.Common.Messages;
using QuaroTia.ViewModels;
using QuaroTia.Views;
using System.Threading.Tasks;
using System.Threading;
using System.IO;
using Google;
using System.Windows.Threading;

namespace QuaroTia.Common.Actions
{
    [ContentProperty("Message")]
    class SNSUploadAction : TriggerAction<DependencyObject>
    {
        /// <summary>
        /// Lets XAML set a fixed message; Invoke uses it in place of the trigger's parameter.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(SNSUploadMessage), typeof(SNSUploadAction), new PropertyMetadata());

        public SNSUploadMessage Message
        {
            get { return (SNSUploadMessage)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            SNSUploadMessage msg = parameter as SNSUploadMessage;
            // A Message set in XAML replaces whatever the trigger passed, so parameter is used
            // only when Message is unset.
            if (Message != null)
            {
                msg = Message;
            }
            if (msg == null)
            {
                DisplayErrorMessage(Properties.Languages.ErrorMessageSourceFileNotSelected);
                return;
            }

            // An empty path list is treated the same as a missing message.
            if(msg.InputFilePaths == null || msg.InputFilePaths.Count() == 0)
            {
                DisplayErrorMessage(Properties.Languages.ErrorMessageSourceFileNotSelected);
                return;
            }

            SNSType snsType = SNSType.NONE;
            // Only SNSType value 2 leads to YouTube; any other value ends the run silently, with
            // no message.
            if (msg.SNSType == 2)
            {
                snsType = Common.SNSType.YOUTUBE;
            }
            else
            {
                return;
            }

            // The action instance is reused for every trigger, so fields from a previous run are
            // cleared first; isCanceled in particular must be false, or the transform completion
            // would be handled as a cancel.
            this.pDialog = null;
            this.UploadFileTotalSize = 0;
            this.Title = null;
            this.Description = null;
            this.InputFilePaths = null;
            this.OutputFilePath = null;
            this.SNSSizeType = Common.SNSSizeType.SizeHD;
            this.SNSPrivacyType = Common.SNSPrivacyType.Private;
            this.cTokenSource = null;
            this.isCanceled = false;

            this.InputFilePaths = msg.InputFilePaths;
            this.Gamma = msg.InputGamma;
            this.RotateAngle = msg.InputRotateAngle;

            // Show SNS SignIn Dialog
            var owner = Window.GetWindow(AssociatedObject);
            SNSUploadWindow snsWindow = new SNSUploadWindow(snsType);
            snsWindow.Owner = owner;
            // Only an explicit true result continues; false or null (window closed) ends the run
            // without a message.
            bool? dialogResult = snsWindow.ShowDialog();
            if (dialogResult == true)
            {
                SNSUploadWindowViewModel model = (SNSUploadWindowViewModel)snsWindow.DataContext;
                this.Title = model.Title;
                // Titles over 100 characters stop the run: 101 characters shows the error, exactly
                // 100 passes, and a null or empty title is not checked.
                if (!String.IsNullOrEmpty(this.Title) && this.Title.Length > 100)
                {
                    this.DisplayErrorMessage(Properties.Languages.ErrorMessageTitleLengthOver);
                    return;
                }

                this.Description = model.Description;
                // Same rule for the description, with a 5000-character limit.
                if (!String.IsNullOrEmpty(this.Description) && this.Description.Length > 5000)
                {
                    this.DisplayErrorMessage(Properties.Languages.ErrorMessageDescriptionLengthOver);
                    return;
                }

                this.SNSSizeType = model.SNSSizeType;
                this.SNSPrivacyType = model.SNSPrivacyType;
            }
            else
            {
                return;
            }

            // OutputFile
            this.OutputFilePath = FilePathUtil.GetTmpFilePath();


            // A new uploader is created for each run, so the handler attached here belongs to this
            // run only; the flow continues in OnOAuthCompleted when authorization finishes.
            this.uploader = new YouTubeUpLoader();
            this.uploader.OAuthCompleted += OnOAuthCompleted;
            this.uploader.oAuth();

        }


        private void OnOAuthCompleted(object sender, EventArgs e)
        {
            OAuthEventArgs args = (OAuthEventArgs)e;
            // Failure is any unsuccessful result or any reported exception. The error text is
            // shown only when the sender is exactly a YouTubeUpLoader; otherwise the run ends
            // silently.
            if(!args.Succeeded || args.exception != null)
            {
                if (sender.GetType().Equals(typeof(YouTubeUpLoader)))
                {
                    DisplayErrorMessage(Properties.Languages.ErrorMessageYoutubeOAuthFailed);
                }
                return;
            }

            // Start Transform
            this.Dispatcher.InvokeAsync(() =>
            {
                // The transform starts before the progress dialog opens. Its callbacks also go
                // through InvokeAsync, so they can't run until this operation blocks in
                // ShowDialog's message loop, and by then pDialog is assigned.
                if (this.StartTransform(this.InputFilePaths, this.OutputFilePath, this.Gamma, this.RotateAngle, this.SNSSizeType))
                {
                    this.ShowProgressDialog(Properties.Languages.ProgressDialogMessageTransforming);
                }
            });

        }

        private bool StartTransform(string[] inFiles, string outFile, int gamma, float rotateAngle, SNSSizeType size)
        {
            // HD 1920x960 is the default, and only Size4K switches to 3840x1920.
            int outputWidth = OutputSizeHDWidth;
            int outputHeight = OutputSizeHDHeight;
            if (size == SNSSizeType.Size4K)
            {
                outputWidth = OutputSize4KWidth;
                outputHeight = OutputSize4KHeight;
            }
            this.SNSSizeType = size;
            _onCompleteMethod = this.OnEquirectangularTransform2Complete;
            Utils.EquirectangularTransform2.ErrorInfo errorInfo = new Utils.EquirectangularTransform2.ErrorInfo();
            // Returns false when processing cannot start; otherwise results arrive later through
            // the progress and completion callbacks passed here.
            if (!Utils.EquirectangularTransform2.SharedInstance().ProcessFiles(this, inFiles, outFile, gamma, rotateAngle,
                                                                             outputWidth, outputHeight, 
                                                                             OnEquirectangularTransform2Progress, OnEquirectangularTransform2Complete, out errorInfo))
            {
                String message;
                // InvalidType gets the size-specific message; every other error gets the generic
                // transform failure.
                if (errorInfo == Utils.EquirectangularTransform2.ErrorInfo.InvalidType)
                {
                    message = Properties.Languages.ErrorMessageCannotUploadLargeSize;
                }
                else
                {
                    message = Properties.Languages.ErrorMessageTransformFailed;
                }
                DisplayErrorMessage(message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Called by the transform when it finishes, and directly with false by
        /// OnProgressDialogCanceled. The isCanceled check makes the cancel path clean up silently
        /// instead of showing a transform error.
        /// </summary>
        public void OnEquirectangularTransform2Complete(bool success)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                if (this.isCanceled)
                {
                    this.DeleteTmpFiles();
                    this.CloseProgressDialog();
                    return;
                }

                if (success)
                {
                    this.UpdateProgressDialog(100);
                    // On success the bar is set to 100 and the upload starts. If the upload cannot
                    // start, temporary files are removed and the dialog is closed before the error
                    // is shown.
                    if (!this.StartUpload(this.OutputFilePath, this.Title, this.Description, this.SNSPrivacyType))
                    {
                        this.DeleteTmpFiles();
                        this.CloseProgressDialog();
                        this.DisplayErrorMessage(Properties.Languages.ErrorMessageUploadFailed);
                        return;
                    }
                    // The same dialog is reused for the upload phase, with a new message and its
                    // value reset to 0.
                    this.ResetProgressMessage(Properties.Languages.ProgressDialogMessageUploading);
                }
                else
                {
                    this.DeleteTmpFiles();
                    this.CloseProgressDialog();
                    String message = Properties.Languages.ErrorMessageTransformFailed;
                    this.DisplayErrorMessage(message);
                }
            });
        }

        /// <summary>
        /// progress is taken as a fraction and truncated: 0.456 becomes 45.
        /// </summary>
        public void OnEquirectangularTransform2Progress(float progress)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                this.UpdateProgressDialog((int)(100d * progress));
            });
        }

        private bool StartUpload(string inFile, string title, string description, SNSPrivacyType privacy)
        {
            // Reflesh&Injection
            string injectionOutputPath = Path.Combine(Path.GetDirectoryName(inFile), Path.GetFileNameWithoutExtension(inFile) + "-injected") + ".mov";
            // The injected path computed above sits beside the input, so C:\tmp\a.mp4 gives
            // C:\tmp\a-injected.mov. Without an uploader nothing starts.
            if (this.uploader == null)
            {
                return false;
            }
            // ingection reads from filePath and writes its mono result to injectionOutputPath; the
            // upload then uses that injected file, not the transform output.
            this.uploader.filePath = inFile;
            if (!this.uploader.ingection(SNSUpLoader.StereoMode.Mono, injectionOutputPath))
            {
                return false;
            }

            // Set Upload parameter
            SNSUpLoader.UploadPrams upload_params = new SNSUpLoader.UploadPrams();
            upload_params.filePath = injectionOutputPath;
            upload_params.title = title;
            upload_params.description = description;
            upload_params.categoryId = "22";
            upload_params.tags = new string[] { "tag1", "tag2" };
            // Each privacy choice maps one to one onto the uploader's state; an unknown value
            // returns false before any upload starts.
            switch (privacy)
            {
                case Common.SNSPrivacyType.Public:
                    upload_params.privacyState = SNSUpLoader.PrivacyState.Public;
                    break;
                case Common.SNSPrivacyType.Private:
                    upload_params.privacyState = SNSUpLoader.PrivacyState.Private;
                    break;
                case Common.SNSPrivacyType.Unlisted:
                    upload_params.privacyState = SNSUpLoader.PrivacyState.Unlisted;
                    break;
                case Common.SNSPrivacyType.FriendsOfFriend:
                    upload_params.privacyState = SNSUpLoader.PrivacyState.FriendOfFriend;
                    break;
                default:
                    return false;
            }
            
            // A new token source for each upload lets OnProgressDialogCanceled cancel it; the
            // completion and failure handlers clear it again.
            this.cTokenSource = new CancellationTokenSource();

            // Upload
            this.uploader.filePath = injectionOutputPath;
            // Handlers are attached before upload is called, so events raised during the call
            // reach them.
            this.uploader.UploadCompleted += OnUploadCompleted;
            this.uploader.Uploading += OnUploading;
            this.uploader.UploadFailed += OnUploadFailed;
            this.uploader.upload(upload_params, this.cTokenSource.Token);

            // Set Upload total file size
            FileInfo finfo = new FileInfo(injectionOutputPath);
            // Read after upload is called; until this is set, OnUploading's zero check keeps
            // progress at 0.
            this.UploadFileTotalSize = finfo.Length;

            return true;
        }

        private void OnUploadCompleted(object sender, EventArgs e)
        {
            // Runs when the upload finishes: temporary files are deleted here, then the dialog
            // work is sent to the dispatcher.
            this.cTokenSource = null;
            this.DeleteTmpFiles();
            this.Dispatcher.InvokeAsync(() =>
            {
                this.UpdateProgressDialog(100);
                this.CloseProgressDialog();
                this.DisplayInfoMessage(Properties.Languages.InfoMessageUploadCompleted);
            });
        }

        private void OnUploading(object sender, EventArgs e)
        {
            UploadEventArgs args = (UploadEventArgs)e;
            int progress = 0;
            // The zero check avoids a division by zero before the size is known, and 100d makes
            // the math double: 2,500,000 of 10,000,000 bytes gives 25.
            if(this.UploadFileTotalSize != 0)
            {
                progress = (int)(100d * args.sentBytes / UploadFileTotalSize);
            }
            this.Dispatcher.InvokeAsync(() =>
            {
                this.UpdateProgressDialog(progress);
            });
        }

        private void OnUploadFailed(object sender, EventArgs e)
        {
            // Both cancellation and real failures end here, so cleanup happens before the cause is
            // inspected.
            this.cTokenSource = null;
            this.DeleteTmpFiles();
            UploadEventArgs args = (UploadEventArgs)e;
            this.Dispatcher.InvokeAsync(() =>
            {
                // A cancelled upload (TaskCanceledException derives from OperationCanceledException)
                // closes the dialog with no message, because the user cancelled it.
                if(args.exception is OperationCanceledException)
                {
                    this.CloseProgressDialog();
                    return;
                }

                // Google API errors come per entry. A youtubeSignupRequired reason (case ignored)
                // replaces the generic message, and each other entry is appended as Message,
                // Domain and Reason lines.
                if(args.exception is GoogleApiException)
                {
                    this.CloseProgressDialog();
                    /*
                     * Bacause 'Message','Domain','Reason' are shown in English, switch to the message of suitable language.
                     * De facto error message is checked by 'Reason'.
                     */
                    string message = Properties.Languages.ErrorMessageUploadFailed;
                    string requestErrorMessage = "";
                    foreach (Google.Apis.Requests.SingleError error in ((GoogleApiException)args.exception).Error.Errors)
                    {
                        if (error.Reason.Equals("youtubeSignupRequired", StringComparison.OrdinalIgnoreCase))
                        {
                            message = Properties.Languages.ErrorMessageYoutubeSignUpRequired;
                        }
                        else
                        {
                            requestErrorMessage = String.Format("{0}\n\n[Message] {1}\n[Domain] {2}\n[Reason] {3}", requestErrorMessage, error.Message, error.Domain, error.Reason);
                        }
                    }

                    // The collected details are shown only while the message is still the generic
                    // one, so a sign-up reason hides the other entries.
                    if(Properties.Languages.ErrorMessageUploadFailed.Equals(message) && requestErrorMessage.Length > 0)
                    {
                        message = String.Format(Properties.Languages.ErrorMessageUploadFailedDispMessage, requestErrorMessage);
                    }

                    this.DisplayErrorMessage(message);
                    return;
                }

                this.CloseProgressDialog();
                this.DisplayErrorMessage(Properties.Languages.ErrorMessageUploadFailed);
            });
        }

        /// <summary>
        /// ShowDialog blocks here but runs a nested message loop, so operations queued by the
        /// transform and upload callbacks keep updating this dialog and finally close it.
        /// </summary>
        private void ShowProgressDialog(String message)
        {
            Window ownerWindow = Window.GetWindow(AssociatedObject);
            this.pDialog = new ProgressDialog
            {
                Minimum = 0,
                Maximum = 100,
                IsIndeterminate = 
                false,
                IsCancelable = true,
                Owner = ownerWindow,
                Message = message,
            };
            this.pDialog.ProgressDialogCanceled += OnProgressDialogCanceled;
            this.pDialog.ShowDialog();
        }

        private void ResetProgressMessage(String message)
        {
            // Does nothing before the dialog exists.
            if (this.pDialog != null)
            {
                this.pDialog.Message = message;
                this.pDialog.Value = 0;
            }
        }

        private void UpdateProgressDialog(int progress)
        {
            // Value uses the 0 to 100 scale set when the dialog was created.
            this.pDialog.Value = progress;
        }

        private void CloseProgressDialog()
        {
            if (this.pDialog != null)
            {
                // ForceClose ends the modal dialog from code; the null check covers runs where no
                // dialog was shown.
                this.pDialog.ForceClose();
            }
        }

        private void OnProgressDialogCanceled(Object sender, EventArgs e)
        {
            // The flag is set first so that the completion call below, and any completion from the
            // transform, cleans up instead of reporting failure. The upload token is then
            // cancelled if an upload is running.
            this.isCanceled = true;
            Utils.EquirectangularTransform2.SharedInstance().Cancel();
            this.OnEquirectangularTransform2Complete(false);
            if (cTokenSource != null)
            {
                cTokenSource.Cancel();
            }
        }

        private void DisplayErrorMessage(String message)
        {
            Window ownerWindow = Window.GetWindow(AssociatedObject);
            // The owner window keeps the box modal over the window that hosts the action.
            MessageBox.Show(ownerWindow, message, String.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        private void DisplayInfoMessage(String message)
        {
            Window ownerWindow = Window.GetWindow(AssociatedObject);
            MessageBox.Show(ownerWindow, message, String.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }


        private void DeleteTmpFiles()
        {
            // Deletes every file in the temporary directory, not only this run's files; a file
            // that fails to delete is skipped so the rest are still removed.
            DirectoryInfo dinfo = new DirectoryInfo(FilePathUtil.GetTmpDirectoryPath());
            foreach (FileInfo f in dinfo.GetFiles())
            {
                try
                {
                    f.Delete();
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Transform output sizes; both are 2:1, and 4K is exactly twice HD in each dimension.
        /// </summary>
        static int OutputSizeHDWidth = 1920;
        static int OutputSizeHDHeight = 960;
        static int OutputSize4KWidth = 3840;
        static int OutputSize4KHeight = 1920;

        /// <summary>
        /// Per-run state, reset in Invoke and read by the asynchronous callbacks that continue the
        /// run.
        /// </summary>
        ProgressDialog pDialog = null;
        long UploadFileTotalSize = 0;
        string Title = null;
        string Description = null;
        string[] InputFilePaths = null;
        string OutputFilePath = null;
        SNSSizeType SNSSizeType = SNSSizeType.SizeHD;
        SNSPrivacyType SNSPrivacyType = SNSPrivacyType.Private;
        int Gamma;
        float RotateAngle;
        /// <summary>
        /// Set in StartUpload and cleared when the upload completes or fails.
        /// </summary>
        CancellationTokenSource cTokenSource;
        /// <summary>
        /// Set by the progress dialog's cancel; checked when the transform completes.
        /// </summary>
        bool isCanceled = false;
        SNSUpLoader uploader;
        public Utils.EquirectangularTransform2.OnCompleteMethod _onCompleteMethod;
    }
}
