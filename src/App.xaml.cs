/*
 * The application object, whose constructor only creates the bootstrapper.
 */
using System.Windows;

namespace IxleDex
{
    public partial class App : Application
    {
        public App()
        {
            new MEFBootstrapper();
        }
    }
}
