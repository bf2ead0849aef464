using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using QuaroTia.Player;

namespace QuaroTia.Views
{
    /// <summary>
    /// 全画面表示のプレイヤーウィンドウ
    /// </summary>
    public partial class FullScreenPlayerWindow : Window
    {
        public FullScreenPlayerWindow(DActionPlayer player)
        {
            InitializeComponent();
            // PlayerUserControl has already detached the surface, since it can have only one
            // parent.
            WindowHostElement.Child = player._classWin32;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }       // Escで閉じる

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The surface is released here so that PlayerUserControl can take it back when
            // Closed is raised.
            WindowHostElement.Child = null;
        }       // プレイヤーを返す
    }
}
