/*
 * Tests start the LHA32 program through dotnet and check its exit codes and extracted bytes.
 * NewDir gives each test a fresh temp folder. Exit code 0 marks success and 5 marks a checked
 * failure.
 */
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
            // Setting the working directory makes relative archive and file names resolve inside
            // the test's folder.
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir };
            // The program's dll is looked for beside the test assembly.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "LHA32.dll"));
            // ArgumentList passes each item as its own argument, so "b c.txt" stays whole.
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            // There is no timeout, so a hung program hangs the test.
            process.WaitForExit();
            return process.ExitCode;
        }

        private static string NewDir() => Directory.CreateTempSubdirectory("lha32-").FullName;

        [Fact]
        public void FewerThanFourArgumentsExit5()
        {
            // Only command, "-" and archive are given, so the program exits with 5.
            Assert.Equal(5, Run(NewDir(), "a", "-", "x.lzh"));
        }

        [Fact]
        public void PackedFilesExtractWithTheirBytes()
        {
            string dir = NewDir();
            File.WriteAllText(Path.Combine(dir, "a.txt"), "first file\n");
            // Bytes 0 and 255 check that binary content survives packing and extraction.
            File.WriteAllBytes(Path.Combine(dir, "b c.txt"), new byte[] { 0, 1, 2, 255, 10 });
            Assert.Equal(0, Run(dir, "a", "-", "t.lzh", "a.txt", "b c.txt"));
            Assert.Equal(0, Run(dir, "e", "-", "t.lzh", "out"));
            foreach (string name in new[] { "a.txt", "b c.txt" })
                Assert.Equal(File.ReadAllBytes(Path.Combine(dir, name)), File.ReadAllBytes(Path.Combine(dir, "out", name)));
        }

        [Fact]
        public void CheckedFailuresExit5()
        {
            string dir = NewDir();
            File.WriteAllText(Path.Combine(dir, "text.lzh"), "no LHA archive");
            Assert.Equal(5, Run(dir, "e", "-", "missing.lzh", "out"));
            Assert.Equal(5, Run(dir, "e", "-", "text.lzh", "out"));
            Assert.Equal(5, Run(dir, "a", "-", "t.lzh", "missing.txt"));
            // Listing a file that is not an archive also exits with 5.
            Assert.Equal(5, Run(dir, "l", "-", "text.lzh", "out"));
        }
    }
}
