using System;
using System.IO;
using HostMgd.ApplicationServices;
using NanoCadHost;
using Teigha.DatabaseServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenteLixApp.Tests
{
    /// <summary>Each test: the host stand-in with a new drawing, a new data base folder and its answers to the prompts.</summary>
    public static class TestHost
    {
        public static Document Start(string answers = "")
        {
            // A new folder under the temp path on every start, so no test reads a data base left
            // by another. This variable and Console are process-wide, which is why tests never run
            // in parallel.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "ZenteLixAppTests", Guid.NewGuid().ToString()));
            // Prompts read these answers in order; with none, a prompt meets the end of input.
            Console.SetIn(new StringReader(answers));
            return Host.Start();
        }

        public static StringWriter CaptureOutput()
        {
            var output = new StringWriter();
            Console.SetOut(output);
            return output;
        }

        /// <summary>Adds the entity to model space; answers name it by its handle.</summary>
        public static string Add(Entity entity)
        {
            var db = Application.DocumentManager.MdiActiveDocument.Database;
            var blockTable = (BlockTable)db.BlockTableId.GetObject(OpenMode.ForRead);
            ((BlockTableRecord)blockTable[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForWrite)).AppendEntity(entity);
            return entity.ObjectId.Handle.ToString();
        }

        public static ObjectId AddRecord(ObjectId tableId, SymbolTableRecord record) =>
            ((SymbolTable)tableId.GetObject(OpenMode.ForWrite)).Add(record);
    }
}
