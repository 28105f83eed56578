/*
 * Gives tests the paths under the data folder named by BACKUP_TEST_DATA and the folder of the test
 * assembly, where they write the program's JSON settings before running it. Tests can also call
 * non-public program methods by reflection, and test parallelization is disabled for the whole
 * assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BackUp.Tests
{
    /// <summary>
    /// Where tests/run keeps the stand-ins' data, and the product's files beside the test assembly.
    /// </summary>
    internal static class TestRun
    {
        /// <summary>
        /// Returns null if the variable is unset, so every path built from it then throws in
        /// Path.Combine.
        /// </summary>
        public static string Data => Environment.GetEnvironmentVariable("BACKUP_TEST_DATA");
        public static string Vendor => Path.Combine(Data, "vendor");
        public static string Ftp => Path.Combine(Data, "ftp");
        public static string Bin => Path.GetDirectoryName(typeof(TestRun).Assembly.Location);
        public static string SecureUrl => System.Configuration.ConfigurationManager.AppSettings["Secure_Url"];

        /// <summary>
        /// Overwrites Settings.json beside the test assembly on each call.
        /// </summary>
        public static void WriteSettings(string json) => File.WriteAllText(Path.Combine(Bin, "Settings.json"), json);
        public static void WriteBackUpFiles(string json) => File.WriteAllText(Path.Combine(Bin, "BackUpFile.json"), json);
        public static void WriteVendor(string name, string json)
        {
            // Creates any parent folders first, so a name such as "a/b.json" works.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Vendor, name)));
            File.WriteAllText(Path.Combine(Vendor, name), json);
        }

        public static string[] VendorLog()
        {
            string file = Path.Combine(Vendor, "log.jsonl");
            // An absent log reads as an empty array.
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        public static string NewFolder()
        {
            // A new GUID in "N" form (32 hex digits) gives each call its own empty folder.
            string folder = Path.Combine(Data, "work", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>A class of a program whose type is not public, by assembly and full name.</summary>
        public static Type ProgramType(string assembly, string name) => Assembly.Load(assembly).GetType(name, true);

        public static object Call(Type type, string method, object target, params object[] args)
        {
            // Static and instance, public and private methods all match; GetMethod throws
            // AmbiguousMatchException when the name is overloaded.
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
            try
            {
                return type.GetMethod(method, flags).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the inner exception, so tests see the method's own exception type
                // rather than the reflection wrapper.
                throw ex.InnerException;
            }
        }
    }
}
