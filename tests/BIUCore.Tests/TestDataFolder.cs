using System.IO;
using System.Runtime.CompilerServices;

namespace BIUCore.Tests
{
    /// <summary>
    /// Keeps every test's settings, plans and stand-in folders out of the user's own data folder.
    /// </summary>
    internal static class TestDataFolder
    {
        [ModuleInitializer]
        internal static void Initialize()
        {
            AppDataFolder.Current = Path.Combine(Path.GetTempPath(), "BackItUp.Tests", Path.GetRandomFileName());
        }
    }
}
