/*
 * Contract for an HTTP server that is started by Run with an address.
 */
namespace Zenranix.TorreTix.HttpServer;

interface IHttpServer
{
	void Run(string address);
}
