// Stand-in for Caliburn.Micro 3 (not served by a package registry): the WPF side, the window manager,
// the bootstrapper, view location and binding, written from IxleDex's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    public class WindowManager : IWindowManager
    {
        public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            CreateWindow(rootModel, false, context, settings).Show();
        }

        /// <summary>
        /// Context and settings are ignored: no window property is taken from settings, as
        /// Caliburn.Micro's WindowManager does.
        /// </summary>
        protected virtual Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            UIElement view = ViewLocator.LocateForModel(rootModel);
            ViewModelBinder.Bind(rootModel, view);
            Window window = view as Window ?? new Window { Content = view };
            window.DataContext = rootModel;
            if (Application.Current != null && Application.Current.MainWindow == null)
                Application.Current.MainWindow = window;
            return window;
        }
    }

    public static class ViewLocator
    {
        // IxleDex.ViewModels.XViewModel -> IxleDex.Views.XView
        public static UIElement LocateForModel(object model)
        {
            string name = model.GetType().FullName.Replace(".ViewModels.", ".Views.");
            name = name.Substring(0, name.Length - "Model".Length);
            Type viewType = AssemblySource.Instance.Concat(new[] { model.GetType().Assembly })
                .Select(x => x.GetType(name)).FirstOrDefault(x => x != null);
            if (viewType == null)
                return new System.Windows.Controls.TextBlock { Text = "Cannot find view for " + model.GetType() };
            return (UIElement)Activator.CreateInstance(viewType);
        }
    }

    public static partial class ViewModelBinder
    {
        public static void Bind(object viewModel, UIElement view)
        {
            FrameworkElement element = view as FrameworkElement;
            if (element == null)
                return;
            element.DataContext = viewModel;
            (viewModel as Screen)?.AttachView(view);
            ApplyConventions(viewModel, element);
        }
    }

    public abstract class BootstrapperBase
    {
        private readonly bool useApplication;

        protected BootstrapperBase(bool useApplication = true)
        {
            this.useApplication = useApplication;
        }

        /// <summary>
        /// Only the dispatcher marshaller and the Startup handler are wired up. Caliburn.Micro's
        /// bootstrapper also hooks the application's Exit and DispatcherUnhandledException events
        /// to OnExit and OnUnhandledException.
        /// </summary>
        public void Initialize()
        {
            if (useApplication && Application.Current != null)
            {
                var dispatcher = Application.Current.Dispatcher;
                Execute.UIThreadMarshaller = action =>
                {
                    if (dispatcher.CheckAccess())
                        action();
                    else
                        dispatcher.Invoke(action);
                };
                Application.Current.Startup += OnStartup;
            }
            AssemblySource.Instance.AddRange(SelectAssemblies().Where(x => !AssemblySource.Instance.Contains(x)));
            Configure();
        }

        protected virtual void Configure() { }

        protected virtual IEnumerable<Assembly> SelectAssemblies()
        {
            return new[] { GetType().Assembly };
        }

        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }

        protected virtual void BuildUp(object instance) { }

        protected virtual void OnStartup(object sender, StartupEventArgs e) { }

        protected void DisplayRootViewFor<TViewModel>(IDictionary<string, object> settings = null)
        {
            IWindowManager windowManager = (IWindowManager)GetInstance(typeof(IWindowManager), null);
            windowManager.ShowWindow(GetInstance(typeof(TViewModel), null), null, settings);
        }
    }
}
