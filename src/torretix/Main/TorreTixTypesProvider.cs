/*
 * Gathers the types of every assembly the injected source supplies into a single list.
 */
namespace Zenranix.TorreTix
{
    using Zenranix.Modeler.Plugins;
    using Zenranix.Modeler.Utility.DIContainer;
    using System.Collections.Generic;
    using System.Linq;

    internal class TorreTixTypesProvider : ITypesProvider
    {
        private readonly IAssemblySource assemblySource;

        public TorreTixTypesProvider(IAssemblySource assemblySource)
        {
            this.assemblySource = assemblySource;
        }

        public IList<System.Type> GetTypes()
        {
            // A new list is built on each call. Assembly.GetTypes throws if any type in an
            // assembly fails to load.
            return assemblySource.GetAssemblies().SelectMany(a => a.GetTypes()).ToList();
        }
    }
}
