/*
 * Builds a throwaway app folder for each test and runs the tool in it. The folder holds a minimal
 * SQLite .mpr, an empty Java file and an empty Gradle home with bin/gradle. Start, RunWith and Run
 * launch the tool through dotnet with that folder as the working directory, so relative paths in
 * arguments resolve inside it. Dispose deletes the whole folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace TorreTix.Tests;

/// <summary>A temporary app folder with an .mpr file, a Java executable and a Gradle home, and runs of torretix on it.</summary>
internal sealed class TestApp : IDisposable
{
    /// <summary>
    /// The path to the tool's DLL comes from assembly metadata on the test assembly. Single throws
    /// if there is no TorreTixDll entry or more than one.
    /// </summary>
    private static readonly string TorreTixDll = typeof(TestApp).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
        .Single(a => a.Key == "TorreTixDll").Value;

    public TestApp(string version = "10.24.0.1")
    {
        // A new GUID per instance keeps tests that run in parallel from sharing a folder.
        Dir = Path.Combine(Path.GetTempPath(), "torretix-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(Dir, "app"));
        Directory.CreateDirectory(Path.Combine(Gradle, "bin"));
        File.WriteAllText(Path.Combine(Gradle, "bin", "gradle"), "");
        File.WriteAllText(Java, "");
        WriteMpr(MprPath, version);
    }

    public string Dir { get; }
    public string MprPath => Path.Combine(Dir, "app", "App.mpr");
    public string DeploymentDir => Path.Combine(Dir, "app", "deployment");
    public string Java => Path.Combine(Dir, "java");
    public string Gradle => Path.Combine(Dir, "gradle");
    public string[] JavaOptions => new[] { "--java-home=" + Dir, "--java-exe-path=" + Java };
    /// <summary>
    /// The Java options plus --gradle-home. Most tests put this in front of their own arguments.
    /// </summary>
    public string[] J => JavaOptions.Append("--gradle-home=" + Gradle).ToArray();

    public static void WriteMpr(string path, string version)
    {
        // Pooling=False closes the file on dispose, so the tool and Directory.Delete can use it
        // afterwards.
        using var connection = new SqliteConnection($"Data Source={path};Pooling=False");
        connection.Open();
        var command = connection.CreateCommand();
        // Two units: a project with no container and an empty containment name, and a module
        // inside it. Each unit gets a new random ID.
        command.CommandText = @"CREATE TABLE _MetaData (_ProductVersion TEXT);
            CREATE TABLE Unit (UnitID BLOB, ContainerID BLOB, ContainmentName TEXT, ContentsHash TEXT, Contents BLOB);
            INSERT INTO _MetaData VALUES ($version);
            INSERT INTO Unit VALUES ($project, NULL, '', 'p1', x'00'), ($module, $project, 'Modules', 'm1', x'01');";
        command.Parameters.AddWithValue("$version", version);
        command.Parameters.AddWithValue("$project", Guid.NewGuid().ToByteArray());
        command.Parameters.AddWithValue("$module", Guid.NewGuid().ToByteArray());
        command.ExecuteNonQuery();
    }

    public (int ExitCode, string Output) Run(params string[] args) => RunWith(null, args);

    public (int ExitCode, string Output) RunWith(string gradleHome, params string[] args)
    {
        using var process = Start(gradleHome, args);
        // Reads all output before WaitForExit, so a full output pipe cannot stall the process
        // while the test waits.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output);
    }

    public Process Start(string gradleHome, IEnumerable<string> args)
    {
        var startInfo = new ProcessStartInfo("dotnet") { WorkingDirectory = Dir, RedirectStandardOutput = true };
        startInfo.ArgumentList.Add(TorreTixDll);
        foreach (var arg in args)
            startInfo.ArgumentList.Add(arg);
        // Drops any inherited GRADLE_HOME, so only a value the test passes can supply Gradle
        // through the environment.
        startInfo.Environment.Remove("GRADLE_HOME");
        if (gradleHome != null)
            startInfo.Environment["GRADLE_HOME"] = gradleHome;
        return Process.Start(startInfo);
    }

    /// <summary>
    /// Deletes the folder and everything in it, including any outputs the tool wrote.
    /// </summary>
    public void Dispose() => Directory.Delete(Dir, true);
}
