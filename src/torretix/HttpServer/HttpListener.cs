/*
 * Wraps System.Net.HttpListener so that each incoming request is passed to a caller-supplied
 * function, and the object that function returns is written back as a JSON body. Start opens the
 * listener on the given prefix and moves the accept loop onto a thread-pool thread. That loop
 * queues every accepted context as its own work item, so requests can be handled concurrently.
 * After a response body is written, RequestHandled is raised with the returned model so the owner
 * can react to particular results. Dispose closes the listener, which ends the accept loop.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Zenranix.TorreTix.HttpServer;

public class HttpListener : IDisposable
{
	readonly Func<HttpListenerRequest, HttpListenerResponse, object> handleRequest;

	[SuppressMessage(
			"Minor Code Smell",
			"S2933:Dispose objects before losing scope",
			Justification = "The object will be disposed outside of the torretix."
	)]
	System.Net.HttpListener? _listener;

	/// <summary>
	/// Shared by all requests: camelCase property names, indented output, and null-valued
	/// properties left out of the JSON.
	/// </summary>
	static readonly JsonSerializerSettings serializerSettings = new()
	{
		ContractResolver = new CamelCasePropertyNamesContractResolver(),
		Formatting = Formatting.Indented,
		NullValueHandling = NullValueHandling.Ignore,
	};
	private readonly string address;

	public event Action<object>? RequestHandled;

	public HttpListener(string address, Func<HttpListenerRequest, HttpListenerResponse, object> handleRequest)
	{
		// Platform support is checked before the handler argument, so an unsupported platform
		// throws NotSupportedException even when the handler is null.
		if (!System.Net.HttpListener.IsSupported)
		{
			throw new NotSupportedException("Needs Windows XP SP2, Server 2003 or later.");
		}
		else if (handleRequest == null)
		{
			throw new ArgumentNullException(nameof(handleRequest));
		}

		this.address = address;
		this.handleRequest = handleRequest;
	}

	public void Start()
	{
		// _listener is assigned before the loop is queued, because HandleRequests dereferences it
		// without a null check.
		_listener = StartListener(address);
		ThreadPool.QueueUserWorkItem(delegate
		{
			HandleRequests();
		});
	}

	[SuppressMessage("Major Code Smell", "S2930:\"IDisposables\" should be disposed", Justification = "The object will be disposed outside of the torretix.")]
	static System.Net.HttpListener StartListener(string address)
	{
		var listener = new System.Net.HttpListener
		{
			Prefixes = { address },
		};

		listener.Start();
		return listener;
	}

	void HandleRequests()
	{
		try
		{

			while (_listener!.IsListening)
			{
				// GetContext blocks until a request arrives; the loop only accepts and queues, so
				// a slow handler does not delay accepting the next request.
				ThreadPool.QueueUserWorkItem(HandleRequest, _listener.GetContext());
			}
		}
		catch (HttpListenerException)
		{
			// This will be thrown when the listener is stopped.
		}
	}

	void HandleRequest(object state)
	{
		var context = (HttpListenerContext)state;
		var response = context.Response;
		try
		{
			var request = context.Request;
			// The handler may set response.StatusCode; it must do so here, before the body below
			// is written and the headers are sent.
			var responseModel = handleRequest(request, response);
			var responseString = JsonConvert.SerializeObject(responseModel, serializerSettings);
			var buf = Encoding.UTF8.GetBytes(responseString);
			response.ContentType = "application/json";
			response.ContentLength64 = buf.Length;
			response.OutputStream.Write(buf, 0, buf.Length);
			// Raised only when the body was written without an exception, and before the finally
			// block closes the response.
			RequestHandled?.Invoke(responseModel);
		}
		catch (Exception exception)
		{
			// The request has failed or was already answered by the listener: end it without taking the server down.
			Console.WriteLine($"ERROR: {exception}");
			response.Abort();
		}
		finally
		{
			response.Close();
		}
	}

	[SuppressMessage("CodeQuality", "S3881:\"IDisposable\" should be implemented correctly", Justification = "Implementation adheres to documentation.")]
	public void Dispose()
	{
		// Closing the listener makes the blocked GetContext throw, which ends HandleRequests; if
		// Start was never called this does nothing.
		_listener?.Close();
	}
}
