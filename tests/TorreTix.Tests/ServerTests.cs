/*
 * Tests for server mode. The tool is started with --serve on a free local port, and HTTP requests
 * are sent to its build and shutdown endpoints. Serve waits for the start-up line on standard
 * output before returning a client, so requests never race the server's start. Each test ends by
 * posting shutdown and waiting for exit code 0, and using disposes the process and client if an
 * assertion fails first. Both successful builds and failed builds are answered with 200; malformed
 * requests get 4xx codes.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TorreTix.Tests;

public class ServerTests
{
    /// <summary>
    /// Binds port 0 so the OS assigns a free port, then releases it so the server can take it a
    /// moment later.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static (HttpStatusCode Status, JObject Body) Post(HttpClient client, string path, string body)
    {
        // Blocks on .Result, and every body is parsed as a JSON object, so any response these
        // tests post to, 404 included, must carry one.
        var response = client.PostAsync(path, new StringContent(body, Encoding.UTF8, "application/json")).Result;
        return (response.StatusCode, JObject.Parse(response.Content.ReadAsStringAsync().Result));
    }

    /// <summary>
    /// GRADLE_HOME is left unset (gradleHome is null), so Gradle comes only from the --gradle-home
    /// inside app.J.
    /// </summary>
    private static (System.Diagnostics.Process Server, HttpClient Client) Serve(TestApp app, params string[] options)
    {
        var port = FreePort();
        var server = app.Start(null, app.J.Concat(options).Concat(new[] { "--serve", "--port=" + port }));
        // Reads lines until the server reports it is ready. If the process exits first, ReadLine
        // returns null and Contains throws, failing the test instead of looping forever. The lines
        // not read here stay in the stream for a later ReadToEnd.
        while (!server.StandardOutput.ReadLine().Contains("HTTP Server initialized.")) { }
        return (server, new HttpClient { BaseAddress = new System.Uri($"http://localhost:{port}/") });
    }

    [Fact]
    public void ServerBuildsUntilShutDown()
    {
        using var app = new TestApp();
        var (server, client) = Serve(app, "--log-level=Debug");
        using (server)
        using (client)
        {
            var deploy = $"{{\"target\":\"deploy\",\"projectFilePath\":\"{app.MprPath}\"}}";
            var first = Post(client, "build", deploy);
            Assert.Equal(HttpStatusCode.OK, first.Status);
            Assert.Equal("Success", (string)first.Body["status"]);
            // The first deploy into the server reports that a restart is required; repeating the
            // same deploy reports that none is.
            Assert.True((bool)first.Body["restartRequired"]);
            Assert.False((bool)Post(client, "build", deploy).Body["restartRequired"]);

            var mda = Path.Combine(app.Dir, "out.mda");
            var package = Post(client, "build", $"{{\"target\":\"package\",\"projectFilePath\":\"{app.MprPath}\",\"mdaFilePath\":\"{mda}\"}}");
            Assert.Equal("Success", (string)package.Body["status"]);
            Assert.True(File.Exists(mda));

            // A failed full reload has closed the project, so the next deploy opens the file again.
            void SetProjectUnit(string name)
            {
                // Pooling=False closes the file when the connection is disposed, so the server can
                // open the .mpr again.
                using var connection = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={app.MprPath};Pooling=False");
                connection.Open();
                var command = connection.CreateCommand();
                // Renames the project unit (the row with no container), which the tool fails to
                // load under "x"; putting back "" makes it valid again.
                command.CommandText = $"UPDATE Unit SET ContainmentName = '{name}' WHERE ContainerID IS NULL";
                command.ExecuteNonQuery();
            }
            SetProjectUnit("x");
            // forceFullDeployment asks for a full reload, so the changed file is read and the
            // build fails.
            Assert.Equal("Failure", (string)Post(client, "build", deploy.Replace("}", ",\"forceFullDeployment\":true}")).Body["status"]);
            SetProjectUnit("");
            Assert.Equal("Success", (string)Post(client, "build", deploy).Body["status"]);

            Assert.Equal("HTTP Server shut down successfully.", (string)Post(client, "shutdown", "").Body["message"]);
            Assert.True(server.WaitForExit(10000));
            Assert.Equal(0, server.ExitCode);
            // The server logs at Debug level; after the failed reload and the reopen, its last
            // "Updating running project" line must end with "NOT possible."
            Assert.EndsWith("NOT possible.", server.StandardOutput.ReadToEnd().Split('\n').Last(l => l.Contains("Updating running project")).TrimEnd());
        }
    }

    [Fact]
    public void RequestErrorsAreAnswered()
    {
        using var app = new TestApp();
        var (server, client) = Serve(app);
        using (server)
        using (client)
        {
            // Build requests must be POST; a GET is rejected with 400.
            Assert.Equal(HttpStatusCode.BadRequest, client.GetAsync("build").Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Post(client, "other", "{}").Status);

            var (status, body) = Post(client, "build", "not json");
            Assert.Equal(HttpStatusCode.BadRequest, status);
            // A body that is not JSON is answered with 400 and examples of valid requests.
            Assert.NotEmpty(body["sampleRequestModels"]);
            Assert.Equal("The request body is not a valid JSON object.", (string)Post(client, "build", "").Body["message"]);

            (status, body) = Post(client, "build", $"{{\"target\":\"foo\",\"projectFilePath\":\"{app.MprPath}\"}}");
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Contains("Package, Deploy and SBOM", (string)body["message"]);

            // A relative projectFilePath is rejected with 400.
            Assert.Equal(HttpStatusCode.BadRequest, Post(client, "build", "{\"target\":\"deploy\",\"projectFilePath\":\"app/App.mpr\"}").Status);
            // A package request without mdaFilePath is rejected with 400.
            Assert.Equal(HttpStatusCode.BadRequest, Post(client, "build", $"{{\"target\":\"package\",\"projectFilePath\":\"{app.MprPath}\"}}").Status);

            (status, body) = Post(client, "build", $"{{\"target\":\"deploy\",\"projectFilePath\":\"{Path.Combine(app.Dir, "Missing.mpr")}\"}}");
            // A valid request whose build fails still gets 200; the failure is in status and in
            // problems.errors.
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("Failure", (string)body["status"]);
            Assert.Contains("does not exist", (string)body["problems"]["errors"][0]["message"]);

            using (var raw = new TcpClient("localhost", client.BaseAddress.Port))
            {
                // A POST with no Content-Length header must get 411 in the status line, checked
                // over a raw socket because HttpClient always sends the length.
                raw.GetStream().Write(Encoding.ASCII.GetBytes("POST /build HTTP/1.1\r\nHost: localhost\r\n\r\n"));
                Assert.Contains("411", new StreamReader(raw.GetStream()).ReadLine());
            }

            Assert.Equal("HTTP Server shut down successfully.", (string)Post(client, "shutdown", "").Body["message"]);
            Assert.True(server.WaitForExit(10000));
            Assert.Equal(0, server.ExitCode);
        }
    }
}
