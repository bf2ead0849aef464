/*
 * Switches the YouTube sign-in state. When OAuth state is present and an account name is stored,
 * it revokes the token; otherwise it starts OAuth. Each result is reported in a message box owned
 * by the hosting window.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using QuaroTia.ViewModels;
using QuaroTia.Models.MediaInfo;

namespace QuaroTia.Common.Actions {
    /// <summary>
    /// Action for signing in/out of YOUTUBE account
    /// </summary>

    class YouTubeStateChangeAction : TriggerAction<DependencyObject> {

        /// <summary>
        /// インタラクション本体のアクション。
        /// </summary>
        /// <param name="parameter"></param>
        protected override void Invoke(object parameter) {
            // A new uploader on each trigger, so its handlers belong only to this call.
            SNSUpLoader uploader = new YouTubeUpLoader();

            // Sign-out needs both conditions; if either is missing, sign-in is attempted.
            if (YouTubeUpLoader.YouTubeOAuthState() && Properties.Settings.Default.YoutubeAccountName != null)
            {
                // Sign out
                uploader.RevokeCompleted += OnRevokeCompleted;
                uploader.revokeToken();
            }
            else
            {
                // Sign in
                uploader.OAuthCompleted += OnOAuthCompleted;
                uploader.oAuth();
            }
        }

        private void OnRevokeCompleted(object sender, EventArgs e)
        {
            RevokeEventArgs args = (RevokeEventArgs)e;
            // Sign-out counts as done only when it succeeded and no exception was reported.
            if (args.Succeeded && args.exception == null)
            {
                this.DisplayInfoMessage(Properties.Languages.SNSDialogMessageSignOutCompleted);
            }
            else
            {
                this.DisplayErrorMessage(Properties.Languages.SNSDialogMessageSignOutError);
            }
        }

        private void OnOAuthCompleted(object sender, EventArgs e)
        {
            OAuthEventArgs args = (OAuthEventArgs)e;
            // Same rule for sign-in: any failure flag or exception shows the OAuth error.
            if (!args.Succeeded || args.exception != null)
            {
                this.DisplayErrorMessage(Properties.Languages.ErrorMessageYoutubeOAuthFailed);
                return;
            }
            this.DisplayInfoMessage(Properties.Languages.SNSDialogMessageSignInCompleted);
        }

        private void DisplayErrorMessage(String message)
        {
            Window ownerWindow = Window.GetWindow(AssociatedObject);
            // Hand icon for errors and Asterisk for information, as in the other actions.
            MessageBox.Show(ownerWindow, message, String.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        private void DisplayInfoMessage(String message)
        {
            Window ownerWindow = Window.GetWindow(AssociatedObject);
            MessageBox.Show(ownerWindow, message, String.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }
}
