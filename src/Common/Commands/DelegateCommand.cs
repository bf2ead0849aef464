/*
 * Wraps a delegate as a WPF command, in a parameterless form and a typed form. Both always report
 * that they can execute. Both pass CanExecuteChanged handlers to CommandManager.RequerySuggested,
 * so bound controls requery on WPF's schedule.
 */
namespace QuaroTia.Common.Commands {
    using System;
    using System.Windows.Input;

    /// <summary>
    /// 引数なしのデリゲートを実行するコマンド
    /// </summary>
    public class DelegateCommand : ICommand {
        private readonly Action execute;

        public DelegateCommand(Action execute) {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) {
            return true;
        }

        public void Execute(object parameter) {
            this.execute();
        }
    }

    /// <summary>
    /// 引数付きのデリゲートを実行するコマンド
    /// </summary>
    public class DelegateCommand<T> : ICommand {
        private readonly Action<T> execute;

        public DelegateCommand(Action<T> execute) {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) {
            return true;
        }

        public void Execute(object parameter) {
            // A null parameter becomes default(T), so a value-type T gets zero or false instead of
            // failing the unboxing cast. Any other parameter must be a T, or the cast throws
            // InvalidCastException.
            this.execute(parameter == null ? default(T) : (T)parameter);
        }
    }
}
