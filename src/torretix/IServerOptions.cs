/*
 * Server settings: a serve flag, a base address, a port and an address.
 */
using Zenranix.CommandLine.Shared.Options;

namespace Zenranix.TorreTix
{
	internal interface IServerOptions : IExecutionOptions
	{
		string BaseAddress { get; }
		int Port { get; }
		bool Serve { get; }
		string Address { get; }
	}
}
