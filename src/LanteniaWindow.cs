/*
 * Gives each window the Caliburn.Micro window manager creates the size, position and state stored
 * in the user settings, and saves them again when that window closes, so the next window opens
 * where the last one closed.
 */
using System.Windows;

namespace IxleDex
{
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Windows;
    using Caliburn.Micro;

    public class LanteniaWindow : Caliburn.Micro.WindowManager
    {
        protected override Window CreateWindow(object rootModel, bool isDialog, object context, System.Collections.Generic.IDictionary<string, object> settings)
        {
            Window win = base.CreateWindow(rootModel, isDialog, context, settings);

            // Manual sizing lets the stored Width and Height take effect rather than the window
            // sizing to its content.
            win.AllowsTransparency = false;
            win.SizeToContent = SizeToContent.Manual;
            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            win.Width = Utilities.UserSettings.Settings.WindowWidth;
            win.Height = Utilities.UserSettings.Settings.WindowHeight;
            // Position is applied only when WindowTop differs from -99999; otherwise the window
            // stays centred. If only WindowLeft equals -99999, Left falls back to 100.
            if (Utilities.UserSettings.Settings.WindowTop != -99999)
            {
                win.Top = Utilities.UserSettings.Settings.WindowTop;
                win.WindowStartupLocation = WindowStartupLocation.Manual;
                win.Left = 100;
                if (Utilities.UserSettings.Settings.WindowLeft != -99999)
                {
                    win.Left = Utilities.UserSettings.Settings.WindowLeft;
                }
            }

            // A stored Minimized state is skipped, so the window never opens minimized.
            if (Utilities.UserSettings.Settings.WindowState != WindowState.Minimized)
            {
                win.WindowState = Utilities.UserSettings.Settings.WindowState;
            }

            win.Closing += (sender, e) =>
            {
                // Size and position are recorded only in the Normal state, while the state itself
                // is stored on every close.
                if (win.WindowState == WindowState.Normal)
                {
                    Utilities.UserSettings.Settings.WindowWidth = win.Width;
                    Utilities.UserSettings.Settings.WindowHeight = win.Height;
                    Utilities.UserSettings.Settings.WindowTop = win.Top;
                    Utilities.UserSettings.Settings.WindowLeft = win.Left;
                }
                Utilities.UserSettings.Settings.WindowState = win.WindowState;
                Utilities.UserSettings.Save();
            };

            return win;
        }
    }
}
