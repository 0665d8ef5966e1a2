/*
 * Checks that GenapixClass.loadFTMdlls depends on the application's open command being registered,
 * and that dumpAssemblies lists the assembly tree without framework assemblies. The registry test
 * writes and then deletes a real HKEY_CLASSES_ROOT value, so it needs rights to change that hive.
 */
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace FTM17DLL.Tests
{
    /// <summary>Finding the installed tree application; one class, so the registry cases don't run at once.</summary>
    public class RegistryTests
    {
        /// <summary>
        /// Registry.SetValue needs this full path with the hive name; the later OpenSubKey takes
        /// the path relative to ClassesRoot.
        /// </summary>
        private const string Command = @"HKEY_CLASSES_ROOT\applications\ftm.exe\shell\Open\Command";

        [Fact]
        public void FoundWhenTheOpenCommandIsRegistered()
        {
            GenapixClass genapix = new GenapixClass();
            // An empty value name sets the key's default value, which holds the quoted program
            // path followed by "%1".
            Registry.SetValue(Command, "", "\"C:\\Program Files\\Tree\\ftm.exe\" \"%1\"");
            Assert.True(genapix.loadFTMdlls());

            // The key is opened writable because DeleteValue needs it; once the default value is
            // gone, loadFTMdlls returns false.
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"applications\ftm.exe\shell\Open\Command", true))
                key.DeleteValue("");
            Assert.False(genapix.loadFTMdlls());
        }

        [Fact]
        public void DumpAssembliesListsOnlyOwnAssemblies()
        {
            Assembly asm = typeof(GenapixClass).Assembly;
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            // Level 0 writes the top assembly without indent; NFTMfile, which it references,
            // appears one tab deeper.
            new GenapixClass().dumpAssemblies(ref asm, ref writer, 0);
            // The writer buffers its output, so it is flushed before the stream's bytes are read.
            writer.Flush();
            string text = System.Text.Encoding.UTF8.GetString(stream.ToArray());
            Assert.Contains("Assembly FTM17DLL,", text);
            Assert.Contains("\tAssembly NFTMfile,", text);
            Assert.Contains("Module ", text);
            Assert.DoesNotContain("Assembly System", text);
            Assert.DoesNotContain("mscorlib", text);
        }
    }
}
