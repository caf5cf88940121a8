/*
 * Wraps a PasswordBox, whose Password cannot be data-bound, behind a two-way Password dependency
 * property and copies changes in both directions.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalvaTra.UserControls
{
    /// <summary>
    /// A masked password entry whose Password can be bound.
    /// </summary>
    public class PasswordTextBox : UserControl
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(PasswordTextBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        private readonly PasswordBox passwordBox = new PasswordBox();

        public PasswordTextBox()
        {
            // Typing updates the bound property, which calls OnPasswordChanged; the equality check
            // there stops the value from bouncing back into the box.
            passwordBox.PasswordChanged += (s, e) => Password = passwordBox.Password;
            Content = passwordBox;
        }

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = ((PasswordTextBox)d).passwordBox;
            // A null bound value becomes empty text, which clears the box.
            if (box.Password != (string)e.NewValue) box.Password = (string)e.NewValue ?? string.Empty;
        }
    }
}
