/*
 * Once loaded, the bar binds its title text to the hosting window's Title and hooks that window's
 * Closing, so each close passes through Window_Closing, where the OnClose handlers and then the
 * command can veto it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Dornebex.Noah.Portable.Controls.Common
{
    /// <summary>
    /// The window's title and close button. Every way of closing the window (this button, the
    /// frame's, Alt+F4) asks OnClose and then OnCloseCommand first, which can cancel it.
    /// </summary>
    public partial class WindowTitleBar : UserControl
    {
        public static readonly DependencyProperty OnCloseCommandProperty =
            DependencyProperty.Register("OnCloseCommand", typeof(ICommand), typeof(WindowTitleBar));

        public ICommand OnCloseCommand
        {
            get { return (ICommand)GetValue(OnCloseCommandProperty); }
            set { SetValue(OnCloseCommandProperty, value); }
        }

        public event WindowTitleBarOnCloseEventHandler OnClose;

        private Window window;

        public WindowTitleBar()
        {
            InitializeComponent();
            Loaded += (sender, e) =>
            {
                // Loaded can fire more than once; the null check adds the binding and the Closing
                // handler only once, and a later Loaded retries if no window was found yet.
                if (window == null && (window = Window.GetWindow(this)) != null)
                {
                    txtTitle.SetBinding(TextBlock.TextProperty, new Binding("Title") { Source = window });
                    window.Closing += Window_Closing;
                }
            };
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            var args = new WindowTitleBarOnCloseEventArgs();
            OnClose?.Invoke(this, args);
            // The command sees the same args the handlers saw, and it runs only when none of them
            // cancelled and CanExecute accepts them.
            if (!args.Cancel && OnCloseCommand != null && OnCloseCommand.CanExecute(args))
            {
                OnCloseCommand.Execute(args);
            }
            // Copying Cancel back is what keeps the window open.
            e.Cancel = args.Cancel;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing until Loaded has found the window; Close raises Closing, so the button
            // takes the same checks.
            window?.Close();
        }
    }
}
