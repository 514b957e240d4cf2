using System.Windows.Controls;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Import
{
    /// <summary>
    /// Whether the database's items come with their Boolean alarms or without alarms.
    /// </summary>
    public partial class DatabaseAlarmOptions : UserControl
    {
        public DatabaseAlarmOptions()
        {
            InitializeComponent();
        }
    }
}
