/*
 * Runs the build HTTP service until a client asks it to stop. Run starts the listener with
 * HandleRequest as its callback, then blocks the calling thread on an auto-reset event. The
 * listener's RequestHandled event sets that event once a shutdown response has been written, so
 * Run returns and the using declaration disposes the listener. HandleRequest routes POST requests
 * by path either to the shutdown reply or to the build module, and answers everything else with an
 * error model and status code.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Zenranix.Common;
using Zenranix.Modeler.Utility;
using Newtonsoft.Json;
using static System.Console;

namespace Zenranix.TorreTix.HttpServer;

[Service]
internal class HttpServer : IHttpServer
{
	readonly IBuildModule buildModule;
	readonly AutoResetEvent waitHandle = new(initialState: false);

	public HttpServer([NotNull] IBuildModule buildModule)
	{
		this.buildModule = buildModule ?? throw new ArgumentNullException(nameof(buildModule));
	}

	public void Run(string address)
	{
		using var listener = new HttpListener(address, HandleRequest);
		listener.RequestHandled += OnRequestHandled;
		listener.Start();
		WriteLine("HTTP Server initialized.");

		waitHandle.WaitOne();
		WriteLine("HTTP Server shutting down.");
	}

	object HandleRequest(HttpListenerRequest request, HttpListenerResponse response)
	{
		// The method check comes first, so even the shutdown path must be requested with POST.
		if (request.HttpMethod != "POST")
		{
			response.StatusCode = (int)HttpStatusCode.BadRequest;
			return new FailedBuildResponseModel("Request method must be POST.", null);
		}

		// Both routes accept the path with or without a trailing slash; the shutdown reply keeps
		// the default 200 status.
		if (request.Url.AbsolutePath == "/shutdown" || request.Url.AbsolutePath == "/shutdown/")
		{
			return new ShutdownResponseModel("HTTP Server shut down successfully.");
		}

		if (request.Url.AbsolutePath != "/build" && request.Url.AbsolutePath != "/build/")
		{
			response.StatusCode = (int)HttpStatusCode.NotFound;
			return new FailedBuildResponseModel($"Resource {request.Url.AbsolutePath} was not found.", null);
		}

		return HandleBuildRequest(request, response);
	}

	object HandleBuildRequest(HttpListenerRequest request, HttpListenerResponse response)
	{
		BuildRequestModel model;

		try
		{
			model = ParseBuildRequest(request);
		}
		catch (Exception)
		{
			// Any parse failure, including malformed JSON or a body that deserializes to null,
			// becomes a 400 with a help model, and the build module is never called.
			return CreateInvalidRequestBodyJsonResponse(response);
		}

		// The status chosen by the build module is copied onto the response here, before the model
		// goes back to the listener for serialization.
		var (statusCode, buildResponseModel) = buildModule.ExecuteBuild(model);
		response.StatusCode = (int)statusCode;
		return buildResponseModel;
	}

	static BuildRequestModel ParseBuildRequest(HttpListenerRequest request)
	{
		using (var reader = new StreamReader(request.InputStream))
		{
			return JsonConvert.DeserializeObject<BuildRequestModel>(reader.ReadToEnd())
				?? throw new JsonSerializationException("The request body is empty.");
		}
	}

	static object CreateInvalidRequestBodyJsonResponse(HttpListenerResponse response)
	{
		response.StatusCode = (int)HttpStatusCode.BadRequest;
		return new HelpBuildResponseModel("The request body is not a valid JSON object.");
	}

	void OnRequestHandled(object responseModel)
	{
		if (responseModel is ShutdownResponseModel)
		{
			// Only a shutdown response releases Run; every other handled request leaves the server
			// waiting.
			waitHandle.Set();
		}
	}
}
