/*
 * Carries the FileData of the newly selected file-list item to event handlers.
 */
using System;
using QuaroTia.Models.DataBase;

namespace QuaroTia.Models
{
    /// <summary>
    /// ファイルリストの選択変更イベント引数
    /// </summary>
    public class ListBoxItemChangeEventArgs : EventArgs
    {
        public FileData data;
    }
}
