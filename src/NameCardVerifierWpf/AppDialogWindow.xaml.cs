/*
 * Shows a themed modal message box through the static Show, which builds a private instance, picks
 * its owner and placement, and returns true only when the confirm button set DialogResult. With
 * yesNo the cancel button appears, and closing the window in any other way also yields false.
 */
using System.Windows;

namespace NameCardVerifierWpf
{
    public partial class AppDialogWindow : Window
    {
        private AppDialogWindow(
            string title,
            string message,
            string? note,
            bool showCancel,
            string confirmText,
            string cancelText)
        {
            InitializeComponent();
            ThemeManager.Attach(this);

            Title = title;
            TxtTitle.Text = title;
            TxtMessage.Text = message;
            BtnConfirm.Content = confirmText;
            BtnCancel.Content = cancelText;
            BtnCancel.Visibility = showCancel ? Visibility.Visible : Visibility.Collapsed;

            // A null, empty or whitespace note hides the whole note band instead of leaving an
            // empty strip.
            if (string.IsNullOrWhiteSpace(note))
            {
                NoteBand.Visibility = Visibility.Collapsed;
            }
            else
            {
                TxtNote.Text = note;
            }
        }

        public static bool Show(
            Window? owner,
            string title,
            string message,
            string? note = null,
            bool yesNo = false,
            string confirmText = "확인",
            string cancelText = "닫기")
        {
            // A call from another thread is handed to the application's thread, where the dialog
            // and its owner live.
            if (Application.Current?.Dispatcher is { } appDispatcher && !appDispatcher.CheckAccess())
                return appDispatcher.Invoke(() => Show(owner, title, message, note, yesNo, confirmText, cancelText));

            var dialog = new AppDialogWindow(title, message, note, yesNo, confirmText, cancelText);
            // Without an explicit owner the main window is used. The dialog centres on its owner
            // when either exists, and otherwise centres on the screen.
            dialog.Owner = owner ?? Application.Current?.MainWindow;
            dialog.WindowStartupLocation =
                owner != null || Application.Current?.MainWindow != null
                    ? WindowStartupLocation.CenterOwner
                    : WindowStartupLocation.CenterScreen;

            return dialog.ShowDialog() == true;
        }

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and becomes the value ShowDialog
            // returns.
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
