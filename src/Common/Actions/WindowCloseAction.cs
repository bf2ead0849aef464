/*
 * Closes the window that contains the associated element when the trigger fires.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace QuaroTia.Common.Actions
{
    // <summary>
    // ウインドウのクローズを行います。InteractionTriggerでWindowCloseActionを指定してください。
    // </summary>
    class WindowCloseAction : TriggerAction<FrameworkElement>
    {

        /// <summary>
        /// インタラクション本体のアクション。
        /// </summary>
        /// <param name="parameter"></param>
        protected override void Invoke(object parameter)
        {
            // GetWindow finds the window that hosts the element, wherever the trigger sits.
            Window.GetWindow(AssociatedObject).Close();
        }

    }

}
