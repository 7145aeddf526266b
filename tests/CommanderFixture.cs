using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Com.Beltetro.RD.XPlayCommander;

namespace XPlay.Tests
{
    /// <summary>
    /// A Commander form set to a Studio of its own on 127.0.0.1. Message boxes it shows are closed
    /// and their texts kept in Messages.
    /// </summary>
    public class CommanderFixture : IDisposable
    {
        public readonly StudioFixture Studio = new StudioFixture();
        public readonly frmCommander Form;
        public readonly List<string> Messages = new List<string>();
        public readonly string AppPath = GlobalDeclarations.GetAppPath();
        private readonly System.Windows.Forms.Timer Closer = new System.Windows.Forms.Timer();

        public CommanderFixture()
        {
            foreach (string File in new[] { "XPConfig.cfg", "XPlayStartPlayer.ASX" })
                System.IO.File.Delete(AppPath + File);
            ConfigClass Config = new ConfigClass(AppPath);
            Config.SetValue("ServerName", "127.0.0.1");
            Config.SetValue("PortNumber", Studio.Port.ToString());
            Config.SetValue("IsIPAddress", "True");
            Studio.Client.DisconnectHosts();
            Closer.Interval = 50;
            Closer.Tick += delegate { CloseMessageBoxes(Messages); };
            Closer.Start();
            Form = new frmCommander();
            Form.Show();
        }

        /// <summary>Closes the message boxes that are open and adds their texts to Messages.</summary>
        public static void CloseMessageBoxes(List<string> Messages)
        {
            foreach (Form Open in new List<Form>(Application.OpenForms.Cast()))
            {
                FieldInfo Text = Open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (Text == null) continue;
                Messages.Add((string)Text.GetValue(Open));
                Open.Close();
            }
        }

        public SkinManager Skin
        {
            get { return Form.SkinMObj; }
        }

        /// <summary>A tap on a skin button: its key-down, then its key-up.</summary>
        public void Tap(string Key)
        {
            Skin.ActionBL(Key + "KD", false);
            Skin.ActionBL(Key, true);
        }

        /// <summary>The key of the region at the middle of a key's region on the current screen.</summary>
        public string KeyAt(string Key)
        {
            int SX, SY, EX, EY;
            string Type;
            Skin.GetPosistion(Key, out SX, out SY, out EX, out EY, out Type);
            return Skin.GetKey((SX + EX) / 2, (SY + EY) / 2);
        }

        /// <summary>Runs the form's events until Done holds; false when it does not in time.</summary>
        public bool Until(Func<bool> Done, int Milliseconds = 10000)
        {
            DateTime End = DateTime.Now.AddMilliseconds(Milliseconds);
            while (DateTime.Now < End)
            {
                Application.DoEvents();
                if (Done()) return true;
                Thread.Sleep(10);
            }
            return false;
        }

        public string Config(string Key)
        {
            return new ConfigClass(AppPath).GetValue(Key, null);
        }

        public void Connect()
        {
            Tap("CNBTNCONNECT");
            if (KeyAt("ASXPLAY") != "ASXPLAY") throw new InvalidOperationException("Not connected.");
        }

        public void Dispose()
        {
            Closer.Dispose();
            // The form's own timer is not among its components, so disposing the form leaves it
            // running its reminders (the connection check) in later tests' message loops.
            ((System.Windows.Forms.Timer)typeof(frmCommander).GetField("LEventTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form)).Dispose();
            if (Skin.ClientCom != null) Skin.ClientCom.DisconnectHosts();
            Form.Dispose();
            Studio.Dispose();
        }
    }

    static class FormCollectionExtensions
    {
        public static IEnumerable<Form> Cast(this FormCollection Forms)
        {
            foreach (Form F in Forms) yield return F;
        }
    }
}
