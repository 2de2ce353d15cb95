using System.Windows.Controls;

namespace IxleDex.Views
{
    public partial class AddTrafficDataControllerView : UserControl
    {
        public AddTrafficDataControllerView()
        {
            InitializeComponent();
        }
    }
}
