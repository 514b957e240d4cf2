using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.IO.Compression;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace WIN_911_Patcher
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
