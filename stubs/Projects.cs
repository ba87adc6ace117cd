// Stands in for the Zenranix Modeler, the host program that TorreTix calls: the project, its events and the
// reading of .mpr files (SQLite databases with the tables _MetaData and Unit). Only the members that src/ calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Plugins;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Projects.Conversions;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Storage.Metamodel.Versioning;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.Modeler.Core
{
    public interface IProject
    {
        Guid ID { get; }
        string Name { get; }
        string FilePath { get; }
        string DeploymentDir { get; }
        string ModelVersion { get; set; }
        string ModelDescription { get; set; }
        string SprintrProjectName { get; set; }
        /// <summary>The units of the project, its own unit left out.</summary>
        IList<IStorageUnit> Units { get; }
        void RaiseStructureChanged(object sender);
    }

    public interface IProjectManager
    {
        IProject Project { get; set; }
        void RaiseProjectClosed(IProject project, bool isReload);
        void RaiseBeforeProjectOpened();
        void RaiseProjectOpened(bool isReload);
    }

    /// <summary>No one listens to the project's events here.</summary>
    [Service]
    internal class ProjectManager : IProjectManager
    {
        public IProject Project { get; set; }
        public void RaiseProjectClosed(IProject project, bool isReload) { }
        public void RaiseBeforeProjectOpened() { }
        public void RaiseProjectOpened(bool isReload) { }
    }

    public class ModelerCore
    {
        /// <summary>The stand-in's core has nothing to start.</summary>
        public ModelerCore(IAssemblySource assemblySource, IProjectManager projectManager) { }
    }
}

namespace Zenranix.Modeler.Core.Gui
{
    public interface ITerminal
    {
        void WriteLine(string text);
    }

    [Service]
    internal class ConsoleTerminal : ITerminal
    {
        public void WriteLine(string text) => Console.WriteLine(text);
    }
}

namespace Zenranix.Modeler.Plugins
{
    public interface IPluginManager
    {
        void HandleProjectOpened(IProject project);
        void HandleProjectClosed(IProject project);
    }

    /// <summary>No plug-ins are loaded here.</summary>
    [Service]
    internal class PluginManager : IPluginManager
    {
        public void HandleProjectOpened(IProject project) { }
        public void HandleProjectClosed(IProject project) { }
    }
}

namespace Zenranix.Modeler.Common
{
    public interface IProblemInfo { }

    public static class ProblemsUtil
    {
        public static object ProblemToObject(IProblemInfo problem) => problem.ToString();
    }
}

namespace Zenranix.Modeler.Storage
{
    public interface IStorageUnit
    {
        Guid ID { get; }
    }

    public class StorageUnit : IStorageUnit
    {
        public StorageUnit(Guid id)
        {
            ID = id;
        }

        public Guid ID { get; }
    }

    public class StorageException : Exception
    {
        public StorageException(string message, Exception innerException) : base(message, innerException) { }
    }
}

namespace Zenranix.Modeler.Storage.Metamodel.Versioning
{
    public class Metadata
    {
        public Metadata(string productVersion)
        {
            ProductVersion = productVersion;
        }

        public string ProductVersion { get; }
    }

    public interface IMetadataRetriever
    {
        Result<Metadata> RetrieveMetadata(string mprFilePath);
    }

    [Service]
    internal class MetadataRetriever : IMetadataRetriever
    {
        public Result<Metadata> RetrieveMetadata(string mprFilePath)
        {
            try
            {
                return new Result<Metadata>(Mpr.Database.ReadMetadata(mprFilePath));
            }
            catch (StorageException ex)
            {
                return new Result<Metadata>(ex.Message, ex);
            }
        }
    }
}

namespace Zenranix.Modeler.Storage.Mpr
{
    public class MprUnitInfo
    {
        public MprUnitInfo(string contentsHash)
        {
            ContentsHash = contentsHash;
        }

        public string ContentsHash { get; }
    }

    public class MprInfo
    {
        public MprInfo(Metadata metadata, IDictionary<Guid, MprUnitInfo> units)
        {
            Metadata = metadata;
            Units = units;
        }

        public Metadata Metadata { get; }
        public IDictionary<Guid, MprUnitInfo> Units { get; }
    }

    public interface IMprRepository
    {
        MprInfo LoadMpr(string mprFilePath, IProgressInfo progress, bool writable);
    }

    public interface IDatabaseManager
    {
        T Do<T>(string mprFilePath, Func<Database, T> action);
    }

    public class DatabaseLog
    {
        private readonly List<string> messages = new List<string>();

        public bool IsEmpty => messages.Count == 0;
        public override string ToString() => string.Join(Environment.NewLine, messages);
    }

    /// <summary>An open .mpr file.</summary>
    public class Database
    {
        private readonly SqliteConnection connection;
        private readonly string mprFilePath;

        private Database(SqliteConnection connection, string mprFilePath)
        {
            this.connection = connection;
            this.mprFilePath = mprFilePath;
        }

        public DatabaseLog Log { get; } = new DatabaseLog();

        internal static T Open<T>(string mprFilePath, Func<Database, T> action)
        {
            try
            {
                using var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = mprFilePath, Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString());
                connection.Open();
                return action(new Database(connection, mprFilePath));
            }
            catch (SqliteException ex)
            {
                throw new StorageException($"Could not read '{mprFilePath}': {ex.Message}", ex);
            }
        }

        internal static Metadata ReadMetadata(string mprFilePath) => Open(mprFilePath, db => db.ReadMetadata());

        internal Metadata ReadMetadata() => new Metadata(Query("SELECT _ProductVersion FROM _MetaData", r => r.IsDBNull(0) ? null : r.GetString(0)).FirstOrDefault());

        internal List<(Guid ID, string ContainmentName, string ContentsHash)> ReadUnits() =>
            Query("SELECT UnitID, ContainmentName, ContentsHash FROM Unit", r => (new Guid((byte[])r[0]), r.IsDBNull(1) ? "" : r.GetString(1), r.IsDBNull(2) ? "" : r.GetString(2)));

        /// <summary>Builds the project from the file, reusing the unchanged units that are handed in.</summary>
        public T Load<T>(IProgressInfo progress, IDictionary<Guid, IStorageUnit> unchangedUnits, bool readOnly) where T : class, IStorageUnit
        {
            var rows = ReadUnits();
            var projectRow = rows.FirstOrDefault(u => u.ContainmentName == "");
            if (projectRow.ID == Guid.Empty)
                throw new StorageException($"'{mprFilePath}' holds no project unit.", null);

            var units = rows.Where(u => u.ID != projectRow.ID)
                .Select(u => unchangedUnits.TryGetValue(u.ID, out var unit) ? unit : new StorageUnit(u.ID))
                .ToList();
            var project = unchangedUnits.TryGetValue(projectRow.ID, out var old) && old is Project oldProject ? oldProject : new Project(projectRow.ID, mprFilePath);
            project.SetUnits(units);
            return (T)(IStorageUnit)project;
        }

        private List<TRow> Query<TRow>(string sql, Func<SqliteDataReader, TRow> read)
        {
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            using var reader = command.ExecuteReader();
            var rows = new List<TRow>();
            while (reader.Read())
                rows.Add(read(reader));
            return rows;
        }
    }

    [Service]
    internal class MprRepository : IMprRepository, IDatabaseManager
    {
        public MprInfo LoadMpr(string mprFilePath, IProgressInfo progress, bool writable) =>
            Database.Open(mprFilePath, db => new MprInfo(db.ReadMetadata(), db.ReadUnits().ToDictionary(u => u.ID, u => new MprUnitInfo(u.ContentsHash))));

        public T Do<T>(string mprFilePath, Func<Database, T> action) => Database.Open(mprFilePath, action);
    }
}

namespace Zenranix.Modeler.Projects
{
    public class Project : IProject, IStorageUnit
    {
        public Project(Guid id, string filePath)
        {
            ID = id;
            FilePath = filePath;
        }

        public Guid ID { get; }
        public string FilePath { get; }
        public string Name => Path.GetFileNameWithoutExtension(FilePath);
        public string DeploymentDir => Path.Combine(Path.GetDirectoryName(FilePath) ?? "", "deployment");
        public string ModelVersion { get; set; }
        public string ModelDescription { get; set; }
        public string SprintrProjectName { get; set; }
        public IList<IStorageUnit> Units { get; private set; } = new List<IStorageUnit>();

        internal void SetUnits(IList<IStorageUnit> units) => Units = units;

        /// <summary>No one listens to the structure here.</summary>
        public void RaiseStructureChanged(object sender) { }

        /// <summary>The stand-in reads only the current version's layout, so there is nothing to convert.</summary>
        public bool ConvertProject(string mprFilePath, ConversionMode mode) => true;
    }
}

namespace Zenranix.Modeler.Projects.Conversions
{
    public enum ConversionMode
    {
        Interactive,
        NonInteractive
    }
}

namespace Zenranix.Modeler.Projects.Postprocessing
{
    public static class Postprocessor
    {
        /// <summary>The stand-in's project needs no post-processing.</summary>
        public static void PostprocessProjectStatic(IProject project) { }
    }
}

namespace Zenranix.Modeler.Projects.Filtering
{
    public static class ProjectUtil
    {
        /// <summary>Every unit of the project by its ID, the project's own unit included.</summary>
        public static Dictionary<Guid, IStorageUnit> BuildUnitDictionary(IProject project)
        {
            var units = project.Units.ToDictionary(u => u.ID);
            units[project.ID] = (IStorageUnit)project;
            return units;
        }
    }
}
