using System.Windows.Controls;

namespace IxleDex.Views
{
    public partial class CautionErrorView : UserControl
    {
        public CautionErrorView()
        {
            InitializeComponent();
        }
    }
}
