/*
 * Runs SetupAssembler.exe under mono in its build folder and checks what it does. Without an
 * argument it writes the machine name into XPConfig.cfg, builds one CAB per CPU type and hands
 * each CAB to CEAppMgr. With the argument encoder it starts WMEncoder. Tools are found through a
 * PATH that puts the stubs/setup folder first.
 */
using System;
using System.Diagnostics;
using System.IO;
using Com.Beltetro.RD.XPlayCommander;
using Xunit;

namespace XPlay.Tests
{
    public class SetupAssemblerTests
    {
        /// <summary>
        /// The test assembly's folder with tests/bin swapped for 002_ComBeltetroRD/bin; for
        /// example, .../tests/bin/Debug becomes .../002_ComBeltetroRD/bin/Debug.
        /// </summary>
        static readonly string SetupPath = Path.GetDirectoryName(new Uri(typeof(SetupAssemblerTests).Assembly.CodeBase).LocalPath)
            .Replace(Path.Combine("tests", "bin"), Path.Combine("002_ComBeltetroRD", "bin"));

        static string Run(string FileName, string Arguments)
        {
            ProcessStartInfo Start = new ProcessStartInfo(FileName, Arguments);
            Start.UseShellExecute = false;
            Start.RedirectStandardOutput = true;
            Start.WorkingDirectory = SetupPath;
            // Joined with a colon, the Unix PATH separator. The stubs folder four levels above
            // SetupPath comes first, so its programs are found before any others of the same name.
            Start.EnvironmentVariables["PATH"] = Path.GetFullPath(Path.Combine(SetupPath, "../../../../stubs/setup")) + ":" + Environment.GetEnvironmentVariable("PATH");
            using (Process P = Process.Start(Start))
            {
                // Output is read to the end before WaitForExit, so a full pipe cannot keep the
                // child process waiting.
                string Output = P.StandardOutput.ReadToEnd();
                P.WaitForExit();
                return Output;
            }
        }

        [Fact]
        public void WithoutArgument_WritesServerNameMakesTheCABsAndHandsSetupIniOn()
        {
            // Old CABs and the old config are deleted first, so the checks below see only this
            // run's files.
            foreach (string Old in Directory.GetFiles(SetupPath, "*.CAB")) File.Delete(Old);
            File.Delete(Path.Combine(SetupPath, "XPConfig.cfg"));
            string Output = Run("mono", "SetupAssembler.exe");

            Assert.Equal(System.Windows.Forms.SystemInformation.ComputerName, new ConfigClass(SetupPath + "/").GetValue("ServerName", null));
            foreach (string Cpu in new[] { "ARMV4", "ARM", "SH3", "MIPS", "X86", "WCE420X86" })
            {
                Assert.True(File.Exists(Path.Combine(SetupPath, "XPlayCommander_PPC." + Cpu + ".CAB")));
                Assert.Contains("CEAppMgr: would install XPlayCommander_PPC." + Cpu + ".CAB", Output);
            }
            string Listing = Run("gcab", "-l XPlayCommander_PPC.ARMV4.CAB");
            Assert.Contains("XPlayCommander.exe", Listing);
            Assert.Contains("XPConfig.cfg", Listing);
        }

        [Fact]
        public void WithArgument_StartsTheEncoder()
        {
            Assert.Equal("WMEncoder: started\n", Run("mono", "SetupAssembler.exe encoder"));
        }
    }
}
