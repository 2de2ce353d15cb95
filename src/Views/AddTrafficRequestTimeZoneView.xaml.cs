using System.Windows.Controls;

namespace IxleDex.Views
{
    public partial class AddTrafficRequestTimeZoneView : UserControl
    {
        public AddTrafficRequestTimeZoneView()
        {
            InitializeComponent();
        }
    }
}
