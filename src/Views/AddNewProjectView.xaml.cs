using System.Windows.Controls;

namespace IxleDex.Views
{
    public partial class AddNewProjectView : UserControl
    {
        public AddNewProjectView()
        {
            InitializeComponent();
        }
    }
}
