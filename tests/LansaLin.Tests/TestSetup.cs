using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// Hotkeys, the clipboard and frame rates are shared by the whole display: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LansaLin.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// Points the app-data folder (XDG_CONFIG_HOME under Mono) at a new temporary folder before
        /// any test reads it, so the tests never touch the real user's settings.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTemporaryAppData()
        {
            var folder = Path.Combine(Path.GetTempPath(), "LansaLin.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
