/*
 * Drives a Commander form through its skin, screen by screen, against the Studio that each
 * CommanderFixture starts, and checks the screens, the stored configuration, the Studio's registry
 * values and the texts of closed message boxes. Taps send a key-down, then a key-up. KeyAt shows
 * which screen is up, because a key's region maps back to that key only while the key is on the
 * current screen. Anything that crosses the connection is awaited with Until, which pumps the
 * form's messages, so those assertions poll instead of reading once.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Com.Beltetro.RD.Core.Communcations;
using Com.Beltetro.RD.XPlayCommander;
using Xunit;

namespace XPlay.Tests
{
    public class CommanderTests
    {
        /// <summary>
        /// Reads a private MenuItem field by name through reflection and clicks it, for commands
        /// that have no skin key. A wrong name makes GetField give null, so the call fails with a
        /// NullReferenceException.
        /// </summary>
        static void ClickMenu(object Owner, string Name)
        {
            ((MenuItem)Owner.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Owner)).PerformClick();
        }

        [Fact]
        public void Start_OnTheConnectScreen_AboutAndItsClose()
        {
            using (CommanderFixture C = new CommanderFixture())
            {
                // The connect screen comes first with a skin image loaded; About replaces it, and
                // its close brings the connect screen back.
                Assert.Equal("CNBTNCONNECT", C.KeyAt("CNBTNCONNECT"));
                Assert.NotNull(C.Form.SkinMain.Image);
                C.Tap("CNBTNABOUT");
                Assert.Equal("ABCLOSE", C.KeyAt("ABCLOSE"));
                C.Tap("ABCLOSE");
                Assert.Equal("CNBTNABOUT", C.KeyAt("CNBTNABOUT"));
            }
        }

        [Fact]
        public void ServerOptions_LoadSaveCancelSearchAndPick()
        {
            using (CommanderFixture C = new CommanderFixture())
            {
                C.Tap("CNBTNOPTIONS");
                Assert.Equal("127.0.0.1", C.Form.edServerName.Text);
                Assert.Equal(C.Studio.Port, (int)C.Form.edPortNumber.Value);
                Assert.True(C.Form.edServerName.Visible);

                // The name field is edited and then cancelled, so the stored name must stay as the
                // fixture wrote it and the connect screen must return.
                C.Form.edServerName.Text = "studio.example";
                C.Tap("OP2CANCEL");
                Assert.Equal("127.0.0.1", C.Config("ServerName"));
                Assert.Equal("CNBTNCONNECT", C.KeyAt("CNBTNCONNECT"));

                C.Tap("CNBTNOPTIONS");
                // SearchAddress points the search at the local host, where the fixture's Studio
                // listens. The row is found by the Studio's port in its second column rather than
                // by its place in the list.
                ServiceLocator.SearchAddress = "127.0.0.1";
                C.Tap("OP2SEARCH");
                ListViewItem Found = C.Form.lvServersAround.Items.Cast<ListViewItem>().First(I => I.SubItems[1].Text == C.Studio.Port.ToString());
                Assert.Equal("127.0.0.1", Found.SubItems[2].Text);
                // Both fields are overwritten before the row is selected, so the asserts prove
                // that selecting alone fills address and port from the row.
                C.Form.edServerName.Text = "elsewhere";
                C.Form.edPortNumber.Value = 1;
                Found.Selected = true;
                Assert.Equal("127.0.0.1", C.Form.edServerName.Text);
                Assert.Equal(C.Studio.Port, (int)C.Form.edPortNumber.Value);

                // A host name rather than an address is saved with IsIPAddress False, and Connect
                // then checks that the name still reaches the Studio.
                C.Form.edServerName.Text = "localhost";
                C.Tap("OP2OK");
                Assert.Equal("localhost", C.Config("ServerName"));
                Assert.Equal("False", C.Config("IsIPAddress"));
                C.Connect();
            }
        }

        [Fact]
        public void RequestKey_StoresTheStudiosKey()
        {
            using (CommanderFixture C = new CommanderFixture())
            {
                C.Tap("CNBTNOPTIONS");
                // The key request has no skin key, so its menu item is clicked. The key it brings
                // back must equal the Studio's SecureKey registry value, both in the config and in
                // the form's field.
                ClickMenu(C.Form, "mitGetKey");
                Assert.Equal(C.Studio.CU.ReadReg("SecureKey"), C.Config("SecuretyKey"));
                Assert.Equal(C.Config("SecuretyKey"), C.Form.edSecureKey.Text);
            }
        }

        [Fact]
        public void Connect_DisconnectTotalInputAndAMissingServer()
        {
            using (CommanderFixture C = new CommanderFixture())
            {
                C.Connect();
                // The device ID reaches the Studio only some time after connecting, so it is
                // polled for and then compared with this machine's own.
                Assert.True(C.Until(() => C.Studio.CU.ReadReg("DEVICEID") != null));
                Assert.Equal(new GlobalDeclarations().GetDeviceID(), C.Studio.CU.ReadReg("DEVICEID"));
                C.Tap("ASTOTALIN");
                // Single also proves that no other message box was shown before this one.
                Assert.StartsWith("Coming soon.", C.Messages.Single());
                C.Tap("ASDISCON");
                Assert.Equal("CNBTNCONNECT", C.KeyAt("CNBTNCONNECT"));

                // Port 1 is written straight to the config so that the next connect has no Studio
                // to reach. It must end in a message and leave the connect screen showing.
                new ConfigClass(C.AppPath).SetValue("PortNumber", "1");
                C.Tap("CNBTNCONNECT");
                Assert.StartsWith("Server not found.", C.Messages.Last());
                Assert.Equal("CNBTNCONNECT", C.KeyAt("CNBTNCONNECT"));
            }
        }

        [Fact]
        public void ConnectionCheck_RestartsOnEachReplyAndReconnects()
        {
            using (CommanderFixture C = new CommanderFixture())
            {
                C.Connect();
                // Waits for a reply to the connection check, with a shorter limit than Until's
                // default of ten seconds.
                Assert.True(C.Until(() => C.Skin.CurrAppStatus.SYSConIsResponseReceived, 8000));

                // Restarting the server drops the old connection. Firing the IsConnected reminder
                // by hand, instead of waiting for the form's timer, must build a new client that
                // counts as connected.
                C.Studio.Manager.StopServer();
                C.Studio.Manager.StartServer();
                ComunicatorSXClass Before = C.Skin.ClientCom;
                Reminder.ReminderInfo Stage4 = new Reminder.ReminderInfo();
                Stage4.RemType = ReminderType.IsConnected;
                Stage4.ReturnPar = "CTEST4";
                C.Skin.ReminderEvent(Stage4);
                Assert.NotSame(Before, C.Skin.ClientCom);
                Assert.True(C.Skin.IsConnected);

                // With the server down, the same reminder must show the lost-connection message,
                // clear IsConnected and return to the connect screen.
                C.Studio.Manager.StopServer();
                C.Skin.ReminderEvent(Stage4);
                Assert.StartsWith("Connection to the Server has been lost.", C.Messages.Last());
                Assert.False(C.Skin.IsConnected);
                Assert.Equal("CNBTNCONNECT", C.KeyAt("CNBTNCONNECT"));
            }
        }

        [Fact]
        public void StreamingOptions_FillFromTheStudioAndSave()
        {
            using (CommanderFixture C = new CommanderFixture())
            {
                // The profile row is saved before connecting, and the value it returns is what the
                // options must store as DefaultProfile.
                string Profile = StudioFixture.SaveProfileRow("Pocket");
                C.Connect();
                C.Tap("ASXPLAY");
                // After the main screen opens, DesfaultCD is expected to read -1, so the later 0
                // can only come from the options' save.
                Assert.True(C.Until(() => C.Config("DesfaultCD") == "-1"));
                C.Tap("MSOPTIONS");
                // The lists fill from the Studio after the screen opens: two CD entries and one
                // profile.
                Assert.True(C.Until(() => C.Form.cbOP1CD.Items.Count == 2 && C.Form.cbOP1PROFILE.Items.Count == 1));
                C.Form.cbOP1CD.SelectedIndex = 1;
                C.Form.cbOP1PROFILE.SelectedIndex = 0;
                C.Form.nuOP1PORT.Value = 8090;
                C.Tap("OP1OK");
                Assert.Equal("8090", C.Config("StreamingPortNumber"));
                Assert.Equal("0", C.Config("DesfaultCD"));
                Assert.Equal(Profile, C.Config("DefaultProfile"));
                // The chosen drive also reaches the Studio's registry as a boxed int, so 0.Equals
                // matches it while a string "0" would not.
                Assert.True(C.Until(() => 0.Equals(C.Studio.CU.ReadReg("CDDrive"))));
                Assert.Equal("MSTV", C.KeyAt("MSTV"));
            }
        }

        /// <summary>
        /// Gives the first node of this level whose text matches, or null, so that polls can wait
        /// for a node to appear.
        /// </summary>
        static TreeNode Node(TreeNodeCollection Nodes, string Text)
        {
            return Nodes.Cast<TreeNode>().FirstOrDefault(N => N.Text == Text);
        }

        [Fact]
        public void MediaSelection_PlaylistsTheirItemsAndMyComputer()
        {
            using (CommanderFixture C = new CommanderFixture())
            {
                C.Connect();
                C.Tap("ASXPLAY");
                C.Tap("MSFILES");
                // The Studio's playlists arrive as tree nodes; the items of Favourites, such as
                // two, are awaited only after it is expanded.
                Assert.True(C.Until(() => Node(C.Form.edPlayList.Nodes, "Favourites") != null));
                TreeNode Favourites = Node(C.Form.edPlayList.Nodes, "Favourites");
                Favourites.Expand();
                Assert.True(C.Until(() => Node(Favourites.Nodes, "two") != null));

                C.Tap("MPFILES");
                // After MPFILES, a node tagged with the root path / must appear.
                Assert.True(C.Until(() => C.Form.edPlayList.Nodes.Cast<TreeNode>().Any(N => (string)N.Tag == "/")));
                // Asks the Studio for the music folder's content directly. The folder sub then
                // holds exactly one child node and the file one.wav none.
                C.Skin.SendCommand(C.Skin.ClientCom, XPlayCommands.CommandID.GetPlayData, "PlayListID", Path.Combine(C.Studio.Dir, "music"));
                Assert.True(C.Until(() => Node(C.Form.edPlayList.Nodes, "one.wav") != null));
                Assert.Single(Node(C.Form.edPlayList.Nodes, "sub").Nodes);
                Assert.Empty(Node(C.Form.edPlayList.Nodes, "one.wav").Nodes);
            }
        }

        [Fact]
        public void Play_ThePanelTheASXFileItsButtonsAndMediaEnded()
        {
            using (CommanderFixture C = new CommanderFixture())
            {
                // With 30, the session stays up through the panel checks. With 1, set further
                // down, it must end by itself and bring back the media screen without a stop.
                Environment.SetEnvironmentVariable("XPLAY_WME_FILE_SECONDS", "30");
                C.Connect();
                C.Tap("ASXPLAY");
                C.Tap("MSFILES");
                C.Tap("MPFILES");
                C.Skin.SendCommand(C.Skin.ClientCom, XPlayCommands.CommandID.GetPlayData, "PlayListID", Path.Combine(C.Studio.Dir, "music"));
                Assert.True(C.Until(() => Node(C.Form.edPlayList.Nodes, "one.wav") != null));
                C.Form.edPlayList.SelectedNode = Node(C.Form.edPlayList.Nodes, "one.wav");
                C.Tap("MPPLAY");
                Assert.True(C.Until(() => C.KeyAt("CDCPLAY") == "CDCPLAY"));
                // The ASX file written for the player must point at port 8080 on the Studio's
                // address.
                Assert.Contains("http://127.0.0.1:8080/*", File.ReadAllText(C.AppPath + "XPlayStartPlayer.ASX"));
                // The media info gives the name and a duration of three seconds for one.wav, in
                // hours, minutes and seconds.
                Assert.True(C.Until(() => C.Form.CDMEDIAINFO.Text == "one\r\nDuration: 00:00:03"));

                // A step moves both channels from the left one's level.
                WaveCore Wave = new WaveCore();
                // Left level 0x8000 (32768) goes up to 0xA710 (42768) on both channels, a step of
                // 10000. Then 0x4000 (16384) goes down to 0x18F0 (6384), the same step downward.
                Wave.SetVolume(unchecked((int)0x80008000));
                C.Tap("CDCVOLUMEUP");
                Assert.Equal(unchecked((int)0xA710A710), Wave.GetVolume());
                Wave.SetVolume(0x40004000);
                C.Tap("CDCVOLUMEDOWN");
                Assert.Equal(0x18F018F0, Wave.GetVolume());
                C.Tap("CDCPAUSE");
                C.Tap("CDCPLAY");
                C.Tap("CDCHIDEPANEL");
                // Hiding the panel moves the form's top edge to the bottom of the screen's working
                // area.
                Assert.Equal(Screen.PrimaryScreen.WorkingArea.Bottom, C.Form.Top);

                C.Tap("CDCSTOP");
                Assert.True(C.Until(() => C.KeyAt("MPPLAY") == "MPPLAY"));

                // The same file is played again, and this time the test waits only for the play
                // panel to come and go on its own.
                Environment.SetEnvironmentVariable("XPLAY_WME_FILE_SECONDS", "1");
                C.Form.edPlayList.SelectedNode = Node(C.Form.edPlayList.Nodes, "one.wav");
                C.Tap("MPPLAY");
                Assert.True(C.Until(() => C.KeyAt("CDCPLAY") == "CDCPLAY"));
                Assert.True(C.Until(() => C.KeyAt("MPPLAY") == "MPPLAY"));
            }
        }

        [Fact]
        public void FileSession_NextAndPrevShowTheirMediaInfo()
        {
            using (CommanderFixture C = new CommanderFixture())
            {
                Environment.SetEnvironmentVariable("XPLAY_WME_FILE_SECONDS", "30");
                C.Connect();
                C.Tap("ASXPLAY");
                C.Tap("MSFILES");
                Assert.True(C.Until(() => Node(C.Form.edPlayList.Nodes, "Favourites") != null));
                C.Form.edPlayList.SelectedNode = Node(C.Form.edPlayList.Nodes, "Favourites");
                // Playing a playlist node starts at its first item. Next and previous then move
                // through the items, each showing its own name and duration.
                C.Tap("MPPLAY");
                Assert.True(C.Until(() => C.Form.CDMEDIAINFO.Text.StartsWith("one")));
                C.Tap("CDCNEXTTR");
                Assert.True(C.Until(() => C.Form.CDMEDIAINFO.Text == "two\r\nDuration: 00:01:02"));
                C.Tap("CDCPREVTR");
                Assert.True(C.Until(() => C.Form.CDMEDIAINFO.Text.StartsWith("one")));
                C.Tap("CDCSTOP");
            }
        }

        [Fact]
        public void CDSession_PlaysTheStoredDriveAndItsTracks()
        {
            using (CommanderFixture C = new CommanderFixture())
            {
                // Drive 0 is stored in the Studio's registry before connecting, so the CD screen
                // plays that drive without a visit to the options.
                C.Studio.CU.SaveReg("CDDrive", 0);
                C.Connect();
                C.Tap("ASXPLAY");
                C.Tap("MSCD");
                // CD track durations show minutes and seconds only, unlike the three fields of
                // file sessions.
                Assert.True(C.Until(() => C.Form.CDMEDIAINFO.Text == "Track01\r\nDuration: 00:02"));
                Assert.Equal("CDCNEXTTR", C.KeyAt("CDCNEXTTR"));
                C.Tap("CDCNEXTTR");
                Assert.True(C.Until(() => C.Form.CDMEDIAINFO.Text.StartsWith("Track02")));
                C.Tap("CDCSTOP");
                Assert.True(C.Until(() => C.KeyAt("MSCD") == "MSCD"));
            }
        }

        [Fact]
        public void TVSession_ChannelButtonsAndDigits()
        {
            using (CommanderFixture C = new CommanderFixture())
            {
                // SaveTV(4) makes channel 4 the one the session shows first.
                StudioFixture.SaveTV(4);
                C.Connect();
                C.Tap("ASXPLAY");
                C.Tap("MSTV");
                Assert.True(C.Until(() => C.Form.CDMEDIAINFO.Text == "Channel 4"));
                Assert.Equal("TVC0", C.KeyAt("TVC0"));
                C.Tap("TVCCHNEXT");
                Assert.True(C.Until(() => C.Form.CDMEDIAINFO.Text == "Channel 5"));
                // After 1 and 2, the info reads "Channel - 12" at once, while the digits are still
                // being entered, and only later "Channel 12".
                C.Tap("TVC1");
                C.Tap("TVC2");
                Assert.Equal("Channel - 12", C.Form.CDMEDIAINFO.Text);
                Assert.True(C.Until(() => C.Form.CDMEDIAINFO.Text == "Channel 12"));
                // Entering 1, 2, 3, 4 and 7 must end on channel 7.
                foreach (string Digit in new[] { "TVC1", "TVC2", "TVC3", "TVC4", "TVC7" })
                    C.Tap(Digit);
                Assert.True(C.Until(() => C.Form.CDMEDIAINFO.Text == "Channel 7"));
                C.Tap("TVCSTOPSESSION");
                Assert.True(C.Until(() => C.KeyAt("MSTV") == "MSTV"));
            }
        }

        [Fact]
        public void AUX_ListsSchemaDevicesInputsAndPlay()
        {
            using (CommanderFixture C = new CommanderFixture())
            {
                StudioFixture.SaveAUX();
                C.Connect();
                C.Tap("ASXPLAY");
                C.Tap("MSAUX");
                // The names, devices and inputs come from SaveAUX. The poll waits for both the
                // input list and the audio device text, as they fill separately.
                Assert.True(C.Until(() => C.Form.cbAUXInput.Items.Count == 2 && C.Form.cbAUXAudio.Text == "Line In"));
                Assert.Equal("Camera", C.Form.cbAUXName.Text);
                Assert.Equal("TV Card", C.Form.cbAUXVideo.Text);
                C.Form.cbAUXInput.SelectedIndex = 1;
                // A profile is added and made the default only after the AUX screen has filled. It
                // is deleted again through the Studio's EncoderCore once the session is up, before
                // the stop.
                Guid Profile = StudioFixture.AddProfile();
                new ConfigClass(C.AppPath).SetValue("DefaultProfile", Profile.ToString("B"));
                C.Tap("AUXPLAY");
                Assert.True(C.Until(() => C.KeyAt("CDCSTOP") == "CDCSTOP"));
                new Com.Beltetro.RD.XPlayStudio.EncoderCore(new Com.Beltetro.RD.XPlayStudio.EncoderCore.SessionInfo()).DeleteProfile(Profile);
                C.Tap("CDCSTOP");
                Assert.True(C.Until(() => C.KeyAt("MSAUX") == "MSAUX"));
            }
        }

        [Fact]
        public void StudioErrors_AreShownAndReturnTheScreen()
        {
            using (CommanderFixture C = new CommanderFixture())
            {
                C.Connect();
                C.Tap("ASXPLAY");
                C.Tap("MSFILES");
                C.Tap("MPFILES");
                // A node is added by hand whose tag points at gone.wav in the Studio folder, a
                // file the test expects to be absent. Starting it must show the Studio's error and
                // leave the media screen up.
                C.Form.edPlayList.Nodes.Add(new TreeNode("gone") { Tag = Path.Combine(C.Studio.Dir, "gone.wav") });
                C.Form.edPlayList.SelectedNode = Node(C.Form.edPlayList.Nodes, "gone");
                C.Tap("MPPLAY");
                Assert.True(C.Until(() => C.Messages.Count > 0));
                Assert.StartsWith("The session could not be started", C.Messages[0]);
                Assert.Equal("MPPLAY", C.KeyAt("MPPLAY"));
            }
        }
    }
}
