using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace LHA32.Tests
{
    // Runs the built program as its users do: a child process in a folder of the test's own.
    public class ProgramTests
    {
        private static int Run(string dir, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "LHA32.dll"));
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            process.WaitForExit();
            return process.ExitCode;
        }

        private static string NewDir() => Directory.CreateTempSubdirectory("lha32-").FullName;

        [Fact]
        public void FewerThanFourArgumentsExit5()
        {
            Assert.Equal(5, Run(NewDir(), "a", "-", "x.lzh"));
        }
    }
}
