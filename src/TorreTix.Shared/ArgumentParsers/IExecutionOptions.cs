/*
 * Declares a single check that option types run against a list of extra argument strings.
 */
using System.Collections.Generic;
using Zenranix.Modeler.Utility;

namespace Zenranix.CommandLine.Shared.Options
{
    internal interface IExecutionOptions
    {
        void Check(IList<string> extraArgs);
    }
}
