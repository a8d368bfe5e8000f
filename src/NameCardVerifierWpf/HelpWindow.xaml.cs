namespace NameCardVerifierWpf
{
    using System.Windows;

    public partial class HelpWindow : Window
    {
    }
}
