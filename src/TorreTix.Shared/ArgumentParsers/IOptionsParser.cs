/*
 * Declares parsing an argument list into an Option of T, plus a separate description-output step.
 */
using System.Collections.Generic;
using Zenranix.Modeler.Utility;

namespace Zenranix.CommandLine.Shared.Options
{
    internal interface IOptionsParser<T>
    {
        Option<T> Parse(IList<string> args);

        void OutputDescription();
    }
}
