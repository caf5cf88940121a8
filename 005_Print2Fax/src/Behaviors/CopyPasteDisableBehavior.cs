/*
 * Attached to a UI element, it blocks copy, cut and paste on that element. It does this by adding
 * a preview handler that swallows those commands and by removing the element's context menu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Print2Fax.Behaviors
{
    public class CopyPasteDisableBehavior : Behavior<UIElement>
    {
        protected override void OnAttached()
        {
            CommandManager.AddPreviewExecutedHandler(this.AssociatedObject, textBox_PreviewExecuted);
            (AssociatedObject as FrameworkElement).ContextMenu = null;
        }
        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                // Marking the preview handled stops the command from running, whether it came from
                // a menu or a key binding.
                e.Handled = true;
            }
        }
    }
}
