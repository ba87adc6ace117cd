using System.Collections.Generic;
using Zenranix.Modeler.Utility;

namespace Zenranix.TorreTix
{
    internal interface IExecutionOptions
    {
        void Check(IList<string> extraArgs);
    }
}
