using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxleDex.ViewModels;

namespace IxleDex.Views
{
    public partial class ChartSettingsAnnotationsView : UserControl
    {
        public ChartSettingsAnnotationsView()
        {
            InitializeComponent();
        }

        // A help element's Tag holds the name that the view model's ShowHelp knows it by
        private void ShowHelp(object sender, MouseEventArgs e)
        {
            ((ChartSettingsAnnotationsViewModel)DataContext).ShowHelp((string)((FrameworkElement)sender).Tag);
        }

        private void HideHelp(object sender, MouseEventArgs e)
        {
            ((ChartSettingsAnnotationsViewModel)DataContext).HideHelp();
        }
    }
}
