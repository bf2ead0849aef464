/*
 * Base class for the view models: it raises PropertyChanged by name, lets a subclass react to its
 * own notifications through the virtual OnPropertyChanged, finds the open window that has it as
 * DataContext, and passes information messages to whatever handler is attached to
 * OnInformationMessage.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using QuaroTia.Common.Messengers;

namespace QuaroTia.ViewModels
{
    /// <summary>
    /// ViewModelの基底クラス
    /// </summary>
    internal abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 通知メッセージ表示イベント(InformationMessageActionが受け取る)
        /// </summary>
        public event EventHandler<InformationMessageEventArgs> OnInformationMessage;

        protected ViewModelBase()
        {
            // Subclasses react to their own changes by overriding OnPropertyChanged.
            this.PropertyChanged += this.OnPropertyChanged;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            // The constructor's own subscription means there is always at least one handler.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// このViewModelをDataContextに持つ、開いているウィンドウを取得する
        /// </summary>
        protected T GetWindow<T>() where T : Window
        {
            // Returns null when there is no current application or when no open window of type T
            // has this object as its DataContext; the first match is returned.
            return Application.Current?.Windows.OfType<T>().FirstOrDefault(w => w.DataContext == this);
        }

        /// <summary>
        /// 通知メッセージを表示する。メッセージボックスが閉じられるまで戻らない。
        /// </summary>
        protected void ShowInformationDialog(string title, string message, MessageBoxImage icon)
        {
            var args = new InformationMessageEventArgs()
            {
                Title = title,
                Message = message,
                Icon = icon
            };
            // With no handler attached nothing is shown and the call returns at once.
            OnInformationMessage?.Invoke(this, args);
        }

        public virtual void Dispose()
        {
        }
    }
}
