/*
 * A trigger action that passes the trigger's parameter on to a bound command, so a view event can
 * reach a view model command. CallbackCommand is stored in a dependency property so it can be set
 * by data binding.
 */
namespace QuaroTia.Common.Actions {
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interactivity;

    /// <summary>
    /// ビューと関係なくコマンドを発行するアクションクラス
    /// </summary>
    class CallCommandAction : TriggerAction<DependencyObject> {
        /// <summary>
        /// 呼び出しコマンド
        /// </summary>
        public ICommand CallbackCommand {
            get {
                return (ICommand)GetValue(CallbackCommandProperty);
            }
            set {
                SetValue(CallbackCommandProperty, value);
            }
        }
        /// <summary>
        /// 起動通知依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty CallbackCommandProperty =
            DependencyProperty.Register("CallbackCommand", typeof(ICommand), typeof(CallCommandAction), new PropertyMetadata());

        /// <summary>
        /// アクションが起動した際に実行される処理
        /// </summary>
        /// <param name="parameter"></param>
        protected override void Invoke(object parameter) {
            // Nothing runs when no command is bound or when CanExecute refuses this parameter. The
            // same parameter goes to both CanExecute and Execute.
            if ((CallbackCommand != null) && (CallbackCommand.CanExecute(parameter))) {
                CallbackCommand.Execute(parameter);
            }
        }
    }
}
