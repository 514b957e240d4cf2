using System.Windows;
using System.Windows.Controls;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.PresentationCore.Controls.Labels;

namespace TELTATRA.Source.Opc.UI.WPF.SharedResources.UIElements
{
    /// <summary>
    /// The labels of an object whose view model is an ILabelEditControl (its DataContext): each
    /// label is a button that removes it, and the labels button opens the label window.
    /// </summary>
    public partial class LabelsEditor : UserControl
    {
        public LabelsEditor()
        {
            InitializeComponent();
        }

        private void RemoveLabel(object sender, RoutedEventArgs e)
        {
            (DataContext as ILabelEditControl)?.RemoveLabel((sender as FrameworkElement)?.DataContext as ILabel);
        }
    }
}
