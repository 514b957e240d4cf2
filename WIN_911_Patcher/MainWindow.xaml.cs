/*
 * Applies the patch on a single click. The typed name is split into domain and user, and the
 * password is validated unless IsNetworkServiceUser holds for the account. The account must then
 * pass ValidateAdmin before the module is uninstalled. Each failed check stops with its message in
 * StatusText, and any exception is logged and shown there.
 */
using System;
using System.Windows;
using TELTATRA.Patcher.Helpers;

namespace WIN_911_Patcher
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void OnPatchClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var (domain, user) = UserNameBox.Text.ExtractDomainAndUser();
                var account = domain + "\\" + user;
                var password = UserPasswordBox.Password;

                // When this check is skipped, ValidateAdmin still receives the password exactly as
                // typed, which may be empty.
                if (!account.IsNetworkServiceUser())
                {
                    var validation = UserManager.ValidatePassword(domain, user, password);
                    if (!validation.Result)
                    {
                        StatusText.Text = validation.Error;
                        return;
                    }
                }

                if (!ValidateUserAdmin.ValidateAdmin(account, password))
                {
                    StatusText.Text = "The account is not a member of the local Administrators group.";
                    return;
                }

                // Is reached only after both checks have passed; success itself is not logged
                // here.
                Uninstaller.UninstallModule();
                StatusText.Text = "The patch was applied.";
            }
            catch (Exception ex)
            {
                Logger.WriteLogEntry("Patch FAILED, " + ex.Message);
                StatusText.Text = ex.Message;
            }
        }
    }
}
