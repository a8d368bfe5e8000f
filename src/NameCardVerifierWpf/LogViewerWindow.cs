using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace NameCardVerifierWpf
{
    // The Log button's in-app viewer for the run log document.
    public partial class LogViewerWindow : Window
    {
        public LogViewerWindow(Window owner, FlowDocument document)
        {
            InitializeComponent();
            ThemeManager.Attach(this);
            Owner = owner;
            // Before the owner has been laid out its ActualWidth and ActualHeight are 0, so the
            // set size is used instead.
            double ownerWidth = owner.ActualWidth > 0 ? owner.ActualWidth : owner.Width;
            double ownerHeight = owner.ActualHeight > 0 ? owner.ActualHeight : owner.Height;
            // The window is 90% of the owner with a floor: a 1000-wide owner gives 900, a 700-wide
            // owner gives 720.
            Width = Math.Max(720, ownerWidth * 0.90);
            Height = Math.Max(520, ownerHeight * 0.90);
            RtbLog.Document = document;
            // Close on F2 like the main window's toggle, but never on the auto-repeat of an
            // F2 that is still held down from opening this window.
            _closeOnF2 = !Keyboard.IsKeyDown(Key.F2);
        }

        private bool _closeOnF2;

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                // F2 is always swallowed here, so the read-only log box never receives it.
                e.Handled = true;
                if (_closeOnF2)
                {
                    Close();
                }
                return;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                // Once F2 is released, the next press closes the window.
                _closeOnF2 = true;
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyUp(e);
        }
    }
}
