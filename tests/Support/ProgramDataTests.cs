using System;
using System.IO;
using BelsaTra.Utils;
using BelsaTra.BaseServicesNet;

namespace IxroVex.Tests
{
    /// <summary>
    /// Gives each test a program data folder of its own (local application data root, usage statistics, log), removed
    /// afterwards.
    /// </summary>
    public abstract class ProgramDataTests : IDisposable
    {
        protected readonly string dataDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        protected ProgramDataTests()
        {
            Directory.CreateDirectory(dataDir);
            GenUtils.LocalAppDataRoot = dataDir;
            UsageStatistics.FilePath = Path.Combine(dataDir, "UsageStatistics.json");
            Logger.LogFilePath = Path.Combine(dataDir, "Tormera.log");
        }

        public void Dispose()
        {
            try { Directory.Delete(dataDir, true); } catch (IOException) { }
        }
    }
}
