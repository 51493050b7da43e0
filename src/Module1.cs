/*
 * Wraps the unlha32 native library in a console entry point that either packs files into an
 * archive or extracts one. Main reads a command letter, a switch string, an archive path and
 * further arguments, then calls LhaPackArchive or LhaExtractArchive. Both helpers first check
 * their inputs and probe the library, then build one quoted command line for Unlha. Every failure
 * is thrown as an ApplicationException whose message is a number, and Main turns any exception
 * into exit code 5.
 */
using System;

namespace LHA32
{
    static class Module1
    {
        [System.Runtime.InteropServices.DllImport("unlha32", EntryPoint = "UnlhaGetVersion")]
        private static extern ushort UnlhaGetVersion();

        [System.Runtime.InteropServices.DllImport("unlha32", EntryPoint = "UnlhaGetRunning")]
        private static extern bool UnlhaGetRunning();

        [System.Runtime.InteropServices.DllImport("unlha32", EntryPoint = "UnlhaCheckArchive")]
        private static extern bool UnlhaCheckArchive(string szFileName, int iMode);

        [System.Runtime.InteropServices.DllImport("unlha32", EntryPoint = "Unlha")]
        private static extern int Unlha(int hwnd, string szCmdLine, string szOutput, int dwSize);

        /// <summary>
        /// Returns 0 on success; anything else throws, with 1 (archive missing), 2 (library call
        /// failed), 3 (library busy), 4 (archive check failed) or Unlha's own nonzero result as the
        /// message.
        /// </summary>
        public static int LhaExtractArchive(string @switch, string archiveFile, string extractDir)
        {
            int LhaExtractArchive = default;
            if (!System.IO.File.Exists(archiveFile))
            {
                LhaExtractArchive = 1;
                throw new ApplicationException(LhaExtractArchive.ToString());
            }

            try
            {
                // The returned version is ignored; the call only detects whether the library can
                // be loaded, and any exception becomes code 2.
                UnlhaGetVersion();
            }
            catch (Exception)
            {
                LhaExtractArchive = 2;
                throw new ApplicationException(LhaExtractArchive.ToString());
            }

            if (UnlhaGetRunning())
            {
                LhaExtractArchive = 3;
                throw new ApplicationException(LhaExtractArchive.ToString());
            }

            if (!UnlhaCheckArchive(archiveFile, 0))
            {
                LhaExtractArchive = 4;
                throw new ApplicationException(LhaExtractArchive.ToString());
            }

            // Quoting applies only when the space comes after the first character, because IndexOf
            // must be greater than 0.
            if (archiveFile.IndexOf(' ') > 0)
                archiveFile = "\"" + archiveFile + "\"";
            // The backslash is added before quoting, so C:\My Dir becomes "C:\My Dir\" with the
            // backslash inside the quotes.
            if (!extractDir.EndsWith(@"\"))
                extractDir += @"\";
            if (extractDir.IndexOf(' ') > 0)
                extractDir = "\"" + extractDir + "\"";
            // With switch -r, archive a.lzh and directory out, this sends x -r a.lzh out\ *.
            LhaExtractArchive = Unlha(0, string.Format("x {0} {1} *", @switch + " " + archiveFile, extractDir), null, 0);
            if (LhaExtractArchive != 0)
                throw new ApplicationException(LhaExtractArchive.ToString());
            return LhaExtractArchive;
        }

        public static int LhaPackArchive(string @switch, string archiveFile, string[] packFile)
        {
            int LhaPackArchive = default;
            string cl;

            for (int i = 0; i < packFile.Length; i++)
            {
                // Entries containing * skip the existence check; the archive path itself is not
                // checked here.
                if (packFile[i].IndexOf("*") < 0 && !System.IO.File.Exists(packFile[i]))
                {
                    LhaPackArchive = 1;
                    throw new ApplicationException(LhaPackArchive.ToString());
                }
            }

            try
            {
                UnlhaGetVersion();
            }
            catch (Exception)
            {
                LhaPackArchive = 2;
                throw new ApplicationException(LhaPackArchive.ToString());
            }

            if (UnlhaGetRunning())
            {
                LhaPackArchive = 3;
                throw new ApplicationException(LhaPackArchive.ToString());
            }

            if (archiveFile.IndexOf(' ') > 0)
                archiveFile = "\"" + archiveFile + "\"";
            cl = "";
            for (int i = 0; i < packFile.Length; i++)
            {
                // Quoting rewrites the caller's array elements in place.
                if (packFile[i].IndexOf(' ') > 0)
                    packFile[i] = "\"" + packFile[i] + "\"";
                if (i > 0)
                    cl += " ";
                cl += packFile[i];
            }

            // With switch -r, archive b.lzh and files x.txt and y.txt, this sends a -r b.lzh x.txt
            // y.txt.
            LhaPackArchive = Unlha(0, string.Format("a {0} {1}", @switch + " " + archiveFile, cl), null, 0);
            if (LhaPackArchive != 0)
                throw new ApplicationException(LhaPackArchive.ToString());
            return LhaPackArchive;
        }

        [STAThread]
        public static int Main()
        {
            int Main = default;
            string[] args;
            string[] cl = default;
            try
            {
                args = Environment.GetCommandLineArgs();
                // Index 0 holds the program path, so five entries means command, switch, archive
                // and at least one more argument.
                if (args.Length < 5)
                {
                    Main = 99;
                    throw new ApplicationException(Main.ToString());
                }

                string cmd = args[1];
                string sw = args[2];
                string arc = args[3];
                cl = default;
                cl = new string[1];
                for (int i = 4; i < args.Length; i++)
                {
                    Array.Resize<string>(ref cl, i - 4 + 1);
                    cl[i - 4] = args[i];
                }

                // args[4] is also cl[0]; extraction uses it as the destination, while packing uses
                // every argument from index 4 as the file list.
                string dest = args[4];
                switch (cmd ?? "")
                {
                    case "a":
                        {
                            Main = LhaPackArchive(sw, arc, cl);
                            break;
                        }

                    case "e":
                        {
                            Main = LhaExtractArchive(sw, arc, dest);
                            break;
                        }

                    default:
                        {
                            throw new ApplicationException(cmd);
                        }
                }

                // Both calls throw on any failure and an unrecognised command throws above, so a
                // run that reaches here has succeeded.
                Main = 0;
            }
            catch (Exception)
            {
                // The helpers' numeric codes, the 99 above and unknown commands all end here, so
                // the exit code is only ever 0 or 5.
                Main = 5;
            }

            return Main;
        }
    }
}
