/*
 * Prepares a device install. With no arguments it records this computer's name as ServerName in
 * XPConfig.cfg beside the executable, runs cabwiz.exe on XPlayCommander_PPC.inf and waits for it,
 * then starts CEAppMgr.exe with Setup.ini. Passing any argument instead just starts WMEncoder.exe
 * from the same folder and returns.
 */
using System;

using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;
using Com.Beltetro.RD.XPlayCommander;

namespace Com.Beltetro.RD.TotalInput {
    class SetupAssembler {

        [STAThread]
        static void Main(string[] args) {

            try {

                string ComputerName = SystemInformation.ComputerName;

                if (args.Length > 0) {
                    string AppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";
                    Process Set_Process = new Process();
                    // The path is not quoted: FileName is taken whole, spaces included.
                    Set_Process.StartInfo.FileName = AppPath + "WMEncoder.exe";
                    Set_Process.Start();

                    return;
                }

                string BasePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";

                ConfigClass Config = new ConfigClass(BasePath);
                Config.SetValue("ServerName", ComputerName);

                Process CabWiz_Process = new Process();
                CabWiz_Process.StartInfo.FileName = BasePath + "cabwiz.exe";
                // The trailing backslash is trimmed so it cannot escape the closing quote on the
                // command line, so C:\App\ is passed as "C:\App".
                CabWiz_Process.StartInfo.Arguments = "\"" + BasePath + "XPlayCommander_PPC.inf\"  /dest \"" + BasePath.TrimEnd('\\') + "\"  /cpu ARMV4 ARM SH3 MIPS X86 WCE420X86";
                CabWiz_Process.Start();
                CabWiz_Process.WaitForExit();


                // No folder is given, so CEAppMgr.exe is located by the system's normal search,
                // not taken from BasePath.
                ProcessStartInfo psi = new ProcessStartInfo("CEAppMgr.exe");
                psi.WindowStyle = ProcessWindowStyle.Normal;
                psi.Arguments = "\"" + Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Setup.ini") + "\"";
                Process.Start(psi);


                // The current process cannot exit while it waits on itself, so this pauses for the
                // full ten seconds.
                Process.GetCurrentProcess().WaitForExit(10000);
            } catch (Exception ex) {
                Console.Error.WriteLine(ex.Message);
                Environment.ExitCode = 1;
            }

        }

    }



}
