/*
 * Sets up Caliburn.Micro on a MEF container. Configure builds the container from catalogs of every
 * assembly in AssemblySource and adds the window manager, the event aggregator and the container
 * itself. GetInstance, GetAllInstances and BuildUp then resolve through it, and startup shows the
 * MainViewModel root view. Configure must run before any resolution, because the container field
 * is null until then.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Reflection;
using System.Windows;
using Caliburn.Micro;
using IxleDex.ViewModels;

namespace IxleDex
{
    public class MEFBootstrapper : BootstrapperBase
    {
        private CompositionContainer container;
        public MEFBootstrapper() : base(true)
        {
            // Initialize runs the Caliburn.Micro setup, which calls Configure.
            Initialize();
        }

        protected override void Configure()
        {
            AggregateCatalog aggregateCatalog = new AggregateCatalog(
                AssemblySource.Instance.Select(x => new AssemblyCatalog(x)).OfType<ComposablePartCatalog>());

            container = new CompositionContainer(aggregateCatalog);

            CompositionBatch batch = new CompositionBatch();
            batch.AddExportedValue<IWindowManager>(new LanteniaWindow());
            batch.AddExportedValue<IEventAggregator>(Utilities.Events.Manager);
            // Exporting the container lets composed parts import it.
            batch.AddExportedValue<CompositionContainer>(container);
            container.Compose(batch);
        }

        protected override object GetInstance(Type serviceType, string key)
        {
            // A non-empty key is used as the contract name; otherwise the name comes from the
            // type.
            string contractName = string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(serviceType) : key;
            var exports = container.GetExportedValues<object>(contractName);
            if (exports.Any())
            {
                // When several exports match, only the first is returned.
                return exports.First();
            }

            throw new Exception($"Could not locate any instances of contract {contractName}.");
        }

        protected override IEnumerable<object> GetAllInstances(Type serviceType)
        {
            // When nothing matches, this yields an empty sequence rather than throwing as
            // GetInstance does.
            return container.GetExportedValues<object>(AttributedModelServices.GetContractName(serviceType));
        }

        protected override void BuildUp(object instance)
        {
            container.SatisfyImportsOnce(instance);
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            DisplayRootViewFor<MainViewModel>();
        }

        protected override IEnumerable<Assembly> SelectAssemblies()
        {
            return base.SelectAssemblies();
        }
    }
}
