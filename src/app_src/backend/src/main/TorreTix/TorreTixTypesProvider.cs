namespace Zenranix.TorreTix
{
    using Zenranix.Modeler.Plugins;
    using Zenranix.Modeler.Utility.DIContainer;
    using System.Collections.Generic;
    using System.Linq;

    internal class TorreTixTypesProvider : ITypesProvider
    {
        public IList<System.Type> GetTypes()
        {
            return ModelerAssemblySource.GetPluginAssemblies().SelectMany(a => a.GetTypes()).ToList();
        }
    }
}
