/*
 * Tells a listener to show or close the loading dialog, with Message giving the text.
 */
namespace QuaroTia.Common.Messengers {
    using System;

    /// <summary>
    /// 読み込み中ダイアログ表示のイベント引数
    /// </summary>
    public class LoadingDialogMessageEventArgs : EventArgs {
        /// <summary>
        /// trueで表示、falseで閉じる
        /// </summary>
        public bool IsShow { get; set; }
        public string Message { get; set; }
    }
}
