/*
 * Defines the single help flag and the parser that sets it when either -h or --help appears on the
 * command line.
 */
using Zenranix.CommandLine.Shared.Options;
using Zenranix.Modeler.Utility;
using Mono.Options;

namespace Zenranix.TorreTix
{
    internal class HelpOptions : IHelpOptions
    {
        public bool ShowHelp { get; set; }
    }

    [Service]
    internal class HelpOptionsParser : OptionsParserBase<IHelpOptions, HelpOptions>, IHelpOptionsParser
    {
        protected override OptionSet CreateOptionSet(HelpOptions options)
        {
            OptionSet optionSet = new OptionSet();
            // The prototype has no '=', so the switch takes no value; its presence alone sets
            // ShowHelp.
            optionSet.Add("h|help", "show this message and exit.", s => { options.ShowHelp = true; });
            return optionSet;
        }
    }
}
