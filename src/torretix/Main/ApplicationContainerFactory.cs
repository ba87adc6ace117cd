/*
 * Builds one dependency container per process from the TorreTix assembly source and registers it
 * with the service locator. It then starts the modeler core with the same source and the
 * container's project manager, and GetInstance hands out that shared container.
 */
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

        /// <summary>
        /// The runtime runs this static constructor once, before the first call to GetInstance.
        /// </summary>
        static ApplicationContainerFactory()
        {
            var assemblySource = new TorreTixAssemblySource();
            containerInstance = CreateContainer(assemblySource);
            // Must follow CreateContainer, because it resolves IProjectManager from the finished
            // container.
            InitializeModelerCore(assemblySource, containerInstance);
        }

        internal static IContainer GetInstance()
        {
            return containerInstance;
        }

        private static IContainer CreateContainer(TorreTixAssemblySource assemblySource)
        {
            IContainer container = new ContainerFactory(new TorreTixTypesProvider(assemblySource)).CreateContainer();
            ServiceLocator.Initialize(container);
            return container;
        }

        private static void InitializeModelerCore(TorreTixAssemblySource assemblySource, IContainer container)
        {
            new ModelerCore(assemblySource, container.Resolve<IProjectManager>());
        }
    }
}
