/*
 * Parses command-line arguments into a new TConcrete by letting the subclass bind a Mono.Options
 * OptionSet to that instance, returning it as an Option of TAbstract. The result is empty when
 * parsing throws or the extra-arguments hook rejects the leftovers. Only on success is the
 * caller's list pruned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenranix.Modeler.Utility;
using Mono.Options;
using Zenranix.CommandLine.Shared.Options;
using Option = Zenranix.Modeler.Utility.Option;

namespace Zenranix.TorreTix
{
    internal abstract class OptionsParserBase<TAbstract, TConcrete> : IOptionsParser<TAbstract> where TConcrete : TAbstract, new()
    {
        protected abstract OptionSet CreateOptionSet(TConcrete options);

        public virtual Option<TAbstract> Parse(IList<string> args)
        {
            var options = new TConcrete();
            var parsingOptionSet = CreateOptionSet(options);

            try {
                var extraArgs = parsingOptionSet.Parse(args);

                // Rejecting here returns before pruning, so args stays as passed in.
                if (!this.PerformExtraArgumentsAction(options, extraArgs)) {
                    return Option.Empty<TAbstract>();
                }

                // Matches by value, so a consumed token equal to some leftover is kept too.
                args.RemoveAll(s => !extraArgs.Contains(s));

                return Option.New<TAbstract>(options);
            }
            catch (OptionException e) {
                Console.Write("Error parsing arguments:");
                Console.WriteLine(e.Message);

                return Option.Empty<TAbstract>();
            }
        }

        public virtual void OutputDescription()
        {
            // The fresh instance only feeds the option bindings; its values are never read.
            var parsingOptionSet = CreateOptionSet(new TConcrete());
            parsingOptionSet.WriteOptionDescriptions(Console.Out);
        }

        protected virtual bool PerformExtraArgumentsAction(TConcrete options, List<string> extraArgs)
        {
            return true;
        }
    }
}
