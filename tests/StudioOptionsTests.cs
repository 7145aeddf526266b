/*
 * Drives the Options dialog without showing it: the tests fill its controls, raise button clicks
 * through Click and pick combo entries through Pick. Each test then checks the results in three
 * places: the profile file on disk, the database rows, and the replies the studio sends through
 * the StudioFixture. Every test opens the fixture before the dialog, so the edits made in the
 * dialog can be checked as commands in the same test. Profiles, TV settings and AUX schemas each
 * go through add, change and, where one exists, delete.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Com.Beltetro.RD.XPlayStudio;
using Xunit;
using static Com.Beltetro.RD.XPlayCommander.XPlayCommands;

namespace XPlay.Tests
{
    public class StudioOptionsTests
    {
        /// <summary>Clicks a button of a dialog that is not shown.</summary>
        internal static void Click(Button Button)
        {
            // OnClick is protected, so it is found by reflection as a non-public instance method
            // and called with empty event args. This raises Click and runs its handlers on a form
            // that was never shown, where PerformClick needs the button to be selectable.
            typeof(Button).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(Button, new object[] { EventArgs.Empty });
        }

        static void Pick(ComboBox Box, string Text)
        {
            // Matches on the displayed text of the ComboObject items. First throws when no item
            // shows that text, and the cast throws if the box holds items of another type, so a
            // typo or a missing device fails the test here.
            Box.SelectedItem = Box.Items.Cast<ComboObject>().First(CO => CO.Display == Text);
        }

        [Fact]
        public void Profiles_AddChangeDeleteKeepFileAndRowAndAVideoSessionStreamsWithOne()
        {
            using (StudioFixture S = new StudioFixture())
            using (Options O = new Options())
            {
                O.txtProfileName.Text = "Pocket";
                O.numWidth.Value = 321;
                O.numHeight.Value = 240;
                O.numFrameRate.Value = 15;
                O.numQuality.Value = 300;
                Click(O.btnProfileAdd);
                // Single asserts that the add produced exactly one row, and the row's Value holds
                // the profile's Guid.
                ComboObject Added = O.lstProfiles.Items.Cast<ComboObject>().Single();
                Guid ID = (Guid)Added.Value;
                // The profile file is expected next to the Options assembly, named by the Guid in
                // braced "B" form plus .prx. CodeBase is a URI, so it goes through Uri.LocalPath
                // before Path.GetDirectoryName.
                string File = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Options).Assembly.CodeBase).LocalPath), ID.ToString("B") + ".prx");
                Assert.True(System.IO.File.Exists(File));
                // The entered width of 321 is expected back from the encoder as 322, so the stored
                // profile is not simply the typed value.
                Assert.Equal(322, new EncoderCore(new EncoderCore.SessionInfo()).GetProfile(ID).Width);

                // Selecting the row first marks which profile btnProfileChange updates. The new
                // name must reach the database and the new quality must reach the encoder's
                // profile.
                O.lstProfiles.SelectedItem = Added;
                O.txtProfileName.Text = "Pocket PC";
                O.numQuality.Value = 200;
                Click(O.btnProfileChange);
                Assert.Equal("Pocket PC", new DatabaseRoutines().SelectProfile(ID)[0].Name);
                Assert.Equal(200, new EncoderCore(new EncoderCore.SessionInfo()).GetProfile(ID).Quality);

                // Streaming the .wmv clip with this profile must start and report the title
                // "clip". The same clip with an empty profile ends in an error in StudioTests, so
                // this shows the added profile is usable.
                S.Send(CommandID.StartPlayerMediaFiles, "StreamingPort", "8080", "DefaultProfile", ID.ToString("B"), "ItemID", Path.Combine(S.Dir, "video", "clip.wmv"));
                Assert.NotNull(S.Expect(CommandID.PlayerPlayResponse));
                Assert.Equal("clip", S.Expect(CommandID.SendMediaInfo)[0].ItemValue);

                // Index 0 is the only row, the profile added above. After the delete, its file,
                // its database row and its list row must all be gone.
                O.lstProfiles.SelectedIndex = 0;
                Click(O.btnProfileDelete);
                Assert.False(System.IO.File.Exists(File));
                Assert.Empty(new DatabaseRoutines().SelectProfile(ID));
                Assert.Empty(O.lstProfiles.Items);

                // A data file that does not load is not written over.
                string DB = Path.Combine(S.Dir, "db.xml");
                StudioFixture.SaveProfileRow("Kept");
                string Kept = System.IO.File.ReadAllText(DB);
                // Cutting the last 20 characters leaves the saved XML unfinished, so the next load
                // fails. The second save must then leave these bytes exactly as they are.
                Kept = Kept.Substring(0, Kept.Length - 20);
                System.IO.File.WriteAllText(DB, Kept);
                StudioFixture.SaveProfileRow("New");
                Assert.Equal(Kept, System.IO.File.ReadAllText(DB));
            }
        }

        [Fact]
        public void TV_SettingsAreSavedThenUpdatedAndStartTV()
        {
            using (StudioFixture S = new StudioFixture())
            {
                // Sets, for this process, the device list the dialog's boxes are expected to
                // reflect. Only TV Card names a Tuner input, and the assertions below expect it
                // alone in the TV video box while Camera still shows among the AUX devices.
                Environment.SetEnvironmentVariable("XPLAY_WME_DEVICES", "video:TV Card=Tuner,Composite;video:Camera=Composite;audio:Line In");
                using (Options O = new Options())
                {
                    Assert.Equal(new[] { "Disabled", "TV Card" }, O.cbTVVideo.Items.Cast<ComboObject>().Select(CO => CO.Display));
                    Assert.Contains("Camera", O.cbAUXVideo.Items.Cast<ComboObject>().Select(CO => CO.Display));
                    Pick(O.cbTVVideo, "TV Card");
                    Pick(O.cbTVInput, "Composite");
                    Pick(O.cbTVAudio, "Line In");
                    O.numTVChannel.Value = 9;
                    // OK saves the TV choices. The dialog is then disposed and a new one opened to
                    // see what was stored.
                    Click(O.btnOK);
                }
                using (Options O = new Options())
                {
                    // The fresh dialog must show the saved input, so the settings come back from
                    // storage rather than from the first form.
                    Assert.Equal("Composite", O.cbTVInput.Text);
                    O.numTVChannel.Value = 11;
                    Click(O.btnOK);
                }
                var TV = new DatabaseRoutines().XPlayStudioDS.TVInfo;
                // A single TVInfo row after two OK clicks means the second save updated the row
                // instead of adding one. TVInputSource 1 is Composite's zero-based place after
                // Tuner in TV Card's inputs.
                Assert.Equal(1, TV.Count);
                Assert.Equal("Line In", TV[0].SourceAudio);
                Assert.Equal(1, TV[0].TVInputSource);

                Guid Profile = StudioFixture.AddProfile();
                // The profile Guid goes here in the default format without braces, unlike the "B"
                // form used with the profile list. The session must start on channel 11, set by
                // the second dialog.
                S.Send(CommandID.StartTVPlayer, "StreamingPort", "8080", "DefaultProfile", Profile.ToString());
                Assert.NotNull(S.Expect(CommandID.PlayerPlayTVResponse));
                Assert.Equal("Channel 11", S.Expect(CommandID.SendMediaInfo)[0].ItemValue);
                // Removes the profile that AddProfile created, once the session has been checked.
                new EncoderCore(new EncoderCore.SessionInfo()).DeleteProfile(Profile);
            }
        }

        [Fact]
        public void AUXSchemas_AddChangeDeleteAndTheCommandersListFollows()
        {
            using (StudioFixture S = new StudioFixture())
            using (Options O = new Options())
            {
                O.txtAUXName.Text = "Camera";
                Pick(O.cbAUXVideo, "TV Card");
                Pick(O.cbAUXInput, "Composite");
                Click(O.btnAUXAdd);
                // Selecting the added schema loads its stored values back into the boxes, so the
                // input shows Composite again before the change.
                O.lstAUX.SelectedIndex = 0;
                Assert.Equal("Composite", O.cbAUXInput.Text);
                O.txtAUXName.Text = "Desk camera";
                Pick(O.cbAUXAudio, "Line In");
                Click(O.btnAUXChange);

                // The schema list comes back under GetActiveStreamsResponse and must hold only the
                // renamed schema, not the old name.
                S.Send(CommandID.GetVideoDeviceList);
                var Names = S.Expect(CommandID.GetActiveStreamsResponse);
                Assert.Equal(new[] { "Desk camera" }, StudioFixture.Names(Names));
                S.Send(CommandID.SetAuxSource, "AUXNAME", Names[0].ItemValue);
                // The values are the schema's video device, the audio added by the change, and
                // input 1.
                Assert.Equal(new[] { "TV Card", "Line In", "1" }, StudioFixture.Values(S.Expect(CommandID.PlayerStopAUXResponse)));

                O.lstAUX.SelectedIndex = 0;
                // Deleting the only schema must empty both the dialog's list and the list the
                // studio sends back.
                Click(O.btnAUXDelete);
                Assert.Empty(O.lstAUX.Items);
                S.Send(CommandID.GetVideoDeviceList);
                Assert.Empty(S.Expect(CommandID.GetActiveStreamsResponse));
            }
        }
    }
}
