/*
 * Runs the stub Player assembly under the dotnet host with the given arguments and returns its
 * standard output.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace GalsaNia.Tests.Support
{
    /// <summary>
    /// The host's Player started as its own process, as the README starts it; returns its log.
    /// </summary>
    public static class PlayerProcess
    {
        public static string Run(params string[] args)
        {
            string player = Path.Combine(Repository.Root, "stubs", "Player", "bin", "Debug", "net10.0", "Player.dll");
            // DOTNET_HOST_PATH names the host running the tests when it is set; otherwise dotnet
            // is found on PATH.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet");
            start.ArgumentList.Add(player);
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before waiting, so a full pipe cannot stall the child;
                // the test fails if it has not exited after 60 seconds.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                return output;
            }
        }
    }
}
