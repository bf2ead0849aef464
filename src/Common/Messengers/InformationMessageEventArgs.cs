/*
 * Carries the title, text and MessageBoxImage icon for an information message box requested
 * through an event.
 */
namespace QuaroTia.Common.Messengers {
    using System;
    using System.Windows;

    /// <summary>
    /// 通知メッセージ表示のイベント引数
    /// </summary>
    public class InformationMessageEventArgs : EventArgs {
        public string Title { get; set; }
        public string Message { get; set; }
        public MessageBoxImage Icon { get; set; }
    }
}
