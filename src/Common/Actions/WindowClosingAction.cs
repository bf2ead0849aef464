/*
 * Asks the user to confirm closing a window, from the window's Closing event, and cancels the
 * close when refused. With IsInquiry false it does nothing. With IsClosingDisabled true it only
 * shows an information box and always cancels. Otherwise a Yes/No box decides, and on Yes the
 * window's DataContext is disposed when it is IDisposable.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interactivity;
using QuaroTia.ViewModels;

namespace QuaroTia.Common.Actions {

    /// <summary>
    /// ウインドウのクローズ時に確認を行います。EventTriggerでClosingイベントを指定してください。
    /// </summary>
    class WindowClosingAction : TriggerAction<Window> {
        /// <remarks>指定されていると、問いかけするかどうかを確認を示す</remarks>
        public static readonly DependencyProperty IsInquiryProperty =
            DependencyProperty.Register(
                "IsInquiry",
                typeof(bool),
                typeof(WindowClosingAction),
                new UIPropertyMetadata { DefaultValue = true });

        /// <remarks>指定されていると、クローズキャンセルを示す</remarks>
        public static readonly DependencyProperty IsClosingDisabledProperty =
            DependencyProperty.Register(
                "IsClosingDisabled",
                typeof(bool),
                typeof(WindowClosingAction),
                new UIPropertyMetadata { DefaultValue = false });

        /// <summary>
        /// Caption for the message boxes; empty by default.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(
                "Title",
                typeof(string),
                typeof(WindowClosingAction),
                new UIPropertyMetadata { DefaultValue = string.Empty });

        /// <summary>
        /// Text for both the information box and the Yes/No box.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(
                "Message",
                typeof(string),
                typeof(WindowClosingAction),
                new UIPropertyMetadata { DefaultValue = string.Empty });

        public bool IsInquiry {
            get { return (bool)GetValue(IsInquiryProperty); }
            set { SetValue(IsInquiryProperty, value); }
        }

        public bool IsClosingDisabled {
            get { return (bool)GetValue(IsClosingDisabledProperty); }
            set { SetValue(IsClosingDisabledProperty, value); }
        }

        public string Title {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Message {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        protected override void Invoke(object parameter) {
            Window window = Window.GetWindow(AssociatedObject);

            if (IsInquiry) {
                var ev = parameter as CancelEventArgs;
                // The parameter must be the Closing event's CancelEventArgs; any other trigger
                // throws.
                if (ev == null) {
                    throw new InvalidOperationException("WindowClosingAction can be used only when the Closing event is specified in EventTrigger.");
                }
                if (IsClosingDisabled) {
                     MessageBox.Show(this.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    ev.Cancel = true;
                    return;
                }
                // Only an explicit No cancels; Yes lets the close go on.
                if (MessageBox.Show(this.Message, this.Title, MessageBoxButton.YesNo) == MessageBoxResult.No) {
                    ev.Cancel = true;
                    return;
                }

                // The view model is disposed only when the close will happen, so a cancelled close
                // keeps it alive.
                var d = window.DataContext as IDisposable;
                if (d != null) {
                    d.Dispose();
                }
            }
        }
    }
}
