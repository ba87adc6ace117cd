using Zenranix.CommandLine.Shared;
using Zenranix.Modeler;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Plugins;
using Zenranix.Modeler.Utility.DIContainer;

namespace Zenranix.TorreTix
{
    internal static class ApplicationContainerFactory
    {
        private static readonly IContainer containerInstance;

        static ApplicationContainerFactory()
        {
            var assemblySource = new AssemblySource();
            containerInstance = CreateContainer(assemblySource);
            InitializeModelerCore(assemblySource, containerInstance);
        }

        internal static IContainer GetInstance()
        {
            return containerInstance;
        }

        private static IContainer CreateContainer(AssemblySource assemblySource)
        {
            IContainer container = new ContainerFactory(new AssemblyTypesProvider(assemblySource)).CreateContainer();
            ServiceLocator.Initialize(container);
            return container;
        }

        private static void InitializeModelerCore(AssemblySource assemblySource, IContainer container)
        {
            new ModelerCore(assemblySource, container.Resolve<IProjectManager>());
        }
    }
}
