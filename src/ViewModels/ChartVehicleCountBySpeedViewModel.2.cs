using IxleDex.Utilities;

namespace IxleDex.ViewModels
{
}
