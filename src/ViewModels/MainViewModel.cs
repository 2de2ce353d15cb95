// PLACEHOLDER - to be written (issue 4)
using System.ComponentModel.Composition;
using Caliburn.Micro;
namespace IxleDex.ViewModels
{
    [Export(typeof(MainViewModel))]
    public class MainViewModel : Screen { }
}
