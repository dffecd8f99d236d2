/*
 * Finds the checkout root by walking up from the test binaries to the folder holding GalsaNia.sln;
 * test collections run one at a time.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalsaNia.Tests.Support
{
    /// <summary>
    /// Paths of the checkout the tests run in.
    /// </summary>
    public static class Repository
    {
        public static string Root
        {
            get
            {
                string dir = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "GalsaNia.sln")))
                {
                    // Past the filesystem root this yields null, and Path.Combine then throws
                    // rather than looping forever.
                    dir = Path.GetDirectoryName(dir);
                }
                return dir;
            }
        }

        public static string Data
        {
            get { return Path.Combine(Root, "stubs", "data"); }
        }
    }
}
