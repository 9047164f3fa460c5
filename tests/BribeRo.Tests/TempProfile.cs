using System;
using System.IO;
using Xunit;

// Every test points ApplicationData at a folder of its own, so the environment is shared state: run one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BribeRo.Tests
{
    /// <summary>
    /// Gives each test an empty temporary ApplicationData (XDG_CONFIG_HOME) before any DataService is made,
    /// so that app_data.json, lastuser.txt and certificate.json never touch the real profile.
    /// </summary>
    public abstract class TempProfile : IDisposable
    {
        /// <summary>
        /// This initializer runs before the constructor overwrites the variable, so Dispose can put
        /// the caller's value back.
        /// </summary>
        private readonly string _previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        protected string ProfileFolder { get; } = Path.Combine(Path.GetTempPath(), "bribero-tests-" + Guid.NewGuid().ToString("N"));

        protected TempProfile()
        {
            Directory.CreateDirectory(ProfileFolder);
            // The base constructor runs before the test's own code, so no DataService exists yet
            // when the variable changes.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ProfileFolder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previous);
            // A recursive delete, which removes every file the test wrote as well.
            Directory.Delete(ProfileFolder, true);
        }
    }
}
