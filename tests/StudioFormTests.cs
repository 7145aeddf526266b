/*
 * Drives the Studio's tray form. It checks the icon and menu, checks that the form's server
 * answers a ping, and opens the About, Activation and Options dialogs from the menu to act on the
 * settings store. Options moves the server to another port, which must then answer, and Exit must
 * leave nothing listening there. OpenFromMenu drives each dialog from a timer while the menu click
 * is still under way.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Com.Beltetro.RD.Core.Communcations;
using Com.Beltetro.RD.XPlayStudio;
using Xunit;
using static Com.Beltetro.RD.XPlayCommander.XPlayCommands;

namespace XPlay.Tests
{
    public class StudioFormTests
    {
        /// <summary>
        /// Reads a field by name from the object's runtime type, public or not.
        /// </summary>
        static object Field(object Owner, string Name)
        {
            return Owner.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(Owner);
        }

        /// <summary>
        /// Clicks a tray menu item; Act runs on the dialog it opens, then closes it. A message box
        /// or a failure in Act closes the dialog too and fails the test instead of leaving it open.
        /// </summary>
        static T OpenFromMenu<T>(HidenForm Tray, string MenuItem, Action<T> Act) where T : Form
        {
            // Dialog, Failure and Messages are written from the timer's tick handler and read
            // after the click returns.
            T Dialog = null;
            Exception Failure = null;
            List<string> Messages = new List<string>();
            using (Timer Wait = new Timer())
            {
                Wait.Interval = 50;
                // Each tick first closes any message boxes and collects their text, then takes the
                // first visible form of type T. The null check means Act runs on one dialog only.
                Wait.Tick += delegate
                {
                    CommanderFixture.CloseMessageBoxes(Messages);
                    foreach (Form F in Application.OpenForms)
                    {
                        if (Dialog == null && F is T && F.Visible)
                        {
                            Dialog = (T)F;
                            // An exception from Act is kept, so the dialog still gets closed and
                            // the failure is thrown after the click returns.
                            try { Act(Dialog); }
                            catch (Exception E) { Failure = E; }
                            if (Dialog.Visible) Dialog.Close();
                            return;
                        }
                    }
                };
                // Started before the click, so its ticks can reach the dialog while PerformClick
                // has not yet returned.
                Wait.Start();
                ((MenuItem)Field(Tray, MenuItem)).PerformClick();
            }
            if (Failure != null) throw Failure;
            // Any message box seen during the run fails the test.
            Assert.Empty(Messages);
            return Dialog;
        }

        [Fact]
        public void Tray_StartsTheServerAndMenusAboutActivationOptionsAndExitWork()
        {
            // Built with Start false: the tray form starts the server from the fixture's settings,
            // and the client connects only afterwards.
            using (StudioFixture S = new StudioFixture(false))
            using (HidenForm Tray = new HidenForm())
            {
                NotifyIcon Icon = (NotifyIcon)Field(Tray, "XPSIcon");
                Assert.True(Icon.Visible);
                Assert.NotNull(Icon.Icon);
                Assert.Equal(6, Icon.ContextMenu.MenuItems.Count);
                S.Client = S.Connect();
                S.Send(CommandID.CmdPing);
                Assert.NotNull(S.Expect(CommandID.CmdPing));

                About A = OpenFromMenu<About>(Tray, "mitAbout", D => { });
                Assert.Contains("X-Play Studio", A.Controls[0].Text);

                OpenFromMenu<Activation>(Tray, "mitActivation", D =>
                {
                    D.txtSerial.Text = Guid.NewGuid().ToString("B");
                    D.txtKey.Text = "not-a-real-key";
                    D.btnOK.PerformClick();
                });
                // A key that is not valid is still stored, and the trial check still returns true.
                Assert.Equal("not-a-real-key", S.CU.ReadReg("KEY1"));
                Assert.True(new GlobalDeclarations().ValidateIsTrial(Guid.NewGuid()));

                int NewPort = S.Port + 500;
                OpenFromMenu<Options>(Tray, "mitOptions", D =>
                {
                    // Every control must lie inside its tab page's client area; the failure
                    // message names the page, the control and the bounds.
                    foreach (TabPage Page in ((TabControl)D.Controls[0]).TabPages)
                        foreach (Control C in Page.Controls)
                            Assert.True(Page.ClientRectangle.Contains(C.Bounds), Page.Text + ": " + C.Text + " " + C.Bounds + " outside " + Page.ClientRectangle);
                    Assert.Equal("127.0.0.1", D.txtServerName.Text);
                    Assert.True(D.chkIsIP.Checked);
                    D.txtServerPort.Text = NewPort.ToString();
                    D.cbCDDrive.SelectedIndex = 1;
                    D.btnOK.PerformClick();
                });
                // The new port is saved, and cbCDDrive index 1 is saved as 0.
                Assert.Equal(NewPort, S.CU.ReadReg("ServerPort"));
                Assert.Equal(0, S.CU.ReadReg("CDDrive"));
                // A win2k3 client without a key, as in the secure communications test, reaches the
                // server now listening on the new port.
                ComunicatorSXClass Restarted = new ComunicatorSXClass();
                Restarted.SecurityEnabled = true;
                Restarted.SystemType = OSType.win2k3;
                Assert.True(Restarted.ConnectToHostByIP("127.0.0.1", NewPort));
                S.Client = Restarted;
                S.Send(CommandID.CmdPing);
                Assert.NotNull(S.Expect(CommandID.CmdPing));

                ((MenuItem)Field(Tray, "mitExit")).PerformClick();
                // After Exit, nothing accepts connections on that port.
                Assert.False(new ComunicatorSXClass().ConnectToHostByIP("127.0.0.1", NewPort));
            }
        }
    }
}
