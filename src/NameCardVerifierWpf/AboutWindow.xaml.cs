/*
 * Fills the About window from the running assembly's file version resource, after applying the
 * shared theme, and uses fixed text for any blank field. Clicked links open in the default browser
 * through the shell. The update button runs UpdateChecker with silentIfLatest false, so an
 * up-to-date result is reported rather than skipped.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;
using NameCardVerifierWpf.Services;

namespace NameCardVerifierWpf
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            ThemeManager.Attach(this);
            LoadAssemblyInfo();
        }

        private void LoadAssemblyInfo()
        {
            // Any exception while reading the version resource is swallowed, so labels not yet
            // assigned keep the text the XAML gives them.
            try
            {
                var asm = Assembly.GetExecutingAssembly();
                var fileVer = FileVersionInfo.GetVersionInfo(asm.Location);

                var productName = fileVer.ProductName;
                if (string.IsNullOrWhiteSpace(productName))
                    productName = "명함 데이터 정합성 검수기";
                TxtProductName.Text = productName;

                // ProductVersion wins, then FileVersion, then a fixed string. The build part uses
                // FileVersion, else the same value, so with both missing the detail reads 1.1.1
                // (Build 1.1.1).
                var productVersion = fileVer.ProductVersion ?? fileVer.FileVersion ?? "1.1.1";
                TxtProductVersion.Text = $"Version {productVersion}";
                TxtVersionDetail.Text = $"{productVersion} (Build {fileVer.FileVersion ?? productVersion})";

                var company = fileVer.CompanyName;
                if (string.IsNullOrWhiteSpace(company))
                    company = "zentezo";
                TxtCompany.Text = company;

                var copyright = fileVer.LegalCopyright;
                if (string.IsNullOrWhiteSpace(copyright))
                    copyright = "Copyright © 2026 zentezo. All rights reserved.";
                TxtCopyright.Text = copyright;
            }
            catch { }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // UseShellExecute must be true for a URL to open in the registered browser instead
                // of being started as a program.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                AppDialogWindow.Show(this, "링크 열기", "웹 브라우저를 열 수 없습니다.", ex.Message);
            }
            // Marked handled even after a failed launch, so the Hyperlink does not try to navigate
            // by itself.
            e.Handled = true;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void BtnCheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            await UpdateChecker.CheckForUpdateAsync(this, silentIfLatest: false);
        }
    }
}
