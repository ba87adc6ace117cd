/*
 * Holds the settings for serving mode and the parser that reads them. Defaults are set in the
 * constructor, Check validates the port and, in serving mode, rejects leftover arguments, and
 * Address combines host and port into a URL.
 */
using System.Collections.Generic;
using System.Linq;
using Zenranix.Common.Util;
using Zenranix.CommandLine.Shared.Options;
using Zenranix.Modeler.Utility;
using Mono.Options;

namespace Zenranix.TorreTix
{
    internal class ServerOptions : IServerOptions, IExecutionOptions
    {
        public ServerOptions()
        {
            Serve = false;
            BaseAddress = "localhost";
            Port = 6543;
        }

        public int Port { get; set; }
        public bool Serve { get; set; }

        public string Address => $"http://{BaseAddress}:{Port}/";
        public string BaseAddress { get; set; }

        /// <summary>
        /// Port 0 or 65536 is rejected; leftover arguments cause an error only when Serve is set.
        /// </summary>
        public void Check(IList<string> extraArgs)
        {
            // check port bounds
            if (Port < 1 || Port > 65535)
                throw new OptionConfigurationException("Specified 'port' is invalid. Please specify a value between 1 and 65535.");

            if (Serve && extraArgs.Any())
                throw new OptionConfigurationException("Unrecognized arguments " + extraArgs.CommasAnd());
        }
    }

    [Service]
    internal class ServerOptionsParser : OptionsParserBase<IServerOptions, ServerOptions>, IServerOptionsParser
    {
        protected override OptionSet CreateOptionSet(ServerOptions options)
        {
            OptionSet optionSet = new OptionSet();
            optionSet.Add("serve", "indicates if TorreTix should be executing in service mode.", _ => { options.Serve = true; });
            // The default shown in the help text is read from options when the set is created, so
            // a freshly constructed object shows localhost, and 6543 for the port.
            optionSet.Add("host=", "the listening {ADDRESS} (ip/hostname) used while serving. Default {ADDRESS} is " + options.BaseAddress + ".", a => { options.BaseAddress = a; });
            // Add<int> has Mono.Options convert the value to int before the action stores it.
            optionSet.Add<int>("port=", "the TCP {PORT} number used while serving. Default {PORT} number is " + options.Port + ".", p => { options.Port = p; });
            return optionSet;
        }
    }
}
