/*
 * Drives the studio end to end through StudioFixture: each test sends commands with Send and waits
 * with Expect for a reply of a given command ID, where a null result means no reply came within
 * the wait. Replies often arrive under a command ID that differs from the request's, and the tests
 * pin those pairings. Table turns a reply whose first item holds DataSet XML into one of its
 * tables, and LibraryItem chains two such replies to reach a playlist item. Stored settings are
 * written through the fixture's Save helpers before the session commands, and file sessions are
 * timed through XPLAY_WME_FILE_SECONDS.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Com.Beltetro.RD.Common;
using Com.Beltetro.RD.Core.Communcations;
using Com.Beltetro.RD.XPlayStudio;
using Xunit;
using static Com.Beltetro.RD.XPlayCommander.XPlayCommands;

namespace XPlay.Tests
{
    public class StudioTests
    {
        /// <summary>
        /// Reads the first item's value as DataSet XML and returns the named table. An empty item
        /// array throws, and a name that is not in the XML gives null, so the caller's Rows access
        /// fails.
        /// </summary>
        static DataTable Table(dsCommand.ComItemRow[] Items, string Name)
        {
            DataSet DS = new DataSet();
            DS.ReadXml(new StringReader(Items[0].ItemValue));
            return DS.Tables[Name];
        }

        [Fact]
        public void Start_ListensOnTheRegistrysNameAndPortAndPublishesIt()
        {
            using (StudioFixture S = new StudioFixture())
            {
                // SearchAddress is static, so pointing it at loopback limits the search to the
                // local studio for the whole process.
                ServiceLocator.SearchAddress = "127.0.0.1";
                ArrayList Found = new ServiceLocator().LocateService(new Guid(GlobalDeclarations.X_PLAY_STUDIO_UDP_SEARCH_ID), 1000);
                // Each found service is a comma-separated string, and the studio must report the
                // loopback address, the fixture's port and the loopback address again.
                Assert.Contains("127.0.0.1," + S.Port + ",127.0.0.1", Found.Cast<string>());
                S.Send(CommandID.CmdPing);
                // A ping is answered with IsConnected carrying the single value "Passed".
                Assert.Equal(new[] { "Passed" }, StudioFixture.Values(S.Expect(CommandID.IsConnected)));
            }
        }

        [Fact]
        public void SecurityKey_IsSentToAnInsecureClientUnderTheReplysID()
        {
            using (StudioFixture S = new StudioFixture())
            {
                // A second, plain connection is opened, and the fixture's own client is
                // disconnected and replaced by it, so later fixture calls use this connection.
                ComunicatorSXClass Insecure = new ComunicatorSXClass();
                Assert.True(Insecure.ConnectToHostByIP("127.0.0.1", S.Port));
                S.Client.DisconnectHosts();
                S.Client = Insecure;
                CommandBuilder CB = new CommandBuilder(0);
                // The IV is the command ID's bytes reversed. ToByteArray returns a new array on
                // each call, so the reverse leaves the key bytes passed on the next line in their
                // original order.
                byte[] IV = CB.GetLastCommandID.ToByteArray();
                Array.Reverse(IV);
                var DES = new Com.Beltetro.RD.Common.CryptoUtil.DESBaseSecurityClass(CB.GetLastCommandID.ToByteArray(), IV);
                // The item named GetSecurityKey carries "device", encrypted with the key and IV
                // derived from this command's own ID.
                CB.AddItem(CB.GetLastCommandID, "GetSecurityKey", DES.Encrypt(System.Text.Encoding.ASCII.GetBytes("device")));
                MessageClass Msg = new MessageClass(MessageType.SessionControl);
                // The message is built and queued directly on the plain connection rather than
                // sent through the fixture.
                Msg.SendMessage(CB.CommandXML);
                Insecure.WriteQueue.Enqueue(Msg);

                // The reply must have the Reply opcode type, and its item is decrypted with a key
                // and IV taken from the reply's own command ID, not the request's.
                CommandBuilder Reply = new CommandBuilder(CommunicationsTests.Wait(Insecure).ReadMessage());
                Assert.Equal((int)OpcodeType.Reply, Reply.GetCommand[0].ComType);
                byte[] IV2 = Reply.GetLastCommandID.ToByteArray();
                Array.Reverse(IV2);
                var DES2 = new Com.Beltetro.RD.Common.CryptoUtil.DESBaseSecurityClass(Reply.GetLastCommandID.ToByteArray(), IV2);
                // The decrypted text must equal the stored SecureKey value.
                Assert.Equal(S.CU.ReadReg("SecureKey"), DES2.DecryptToString(Reply.GetComItem[0].ItemBit));
            }
        }

        [Fact]
        public void DeviceRegistration_StoresTheFirstDeviceAndDisconnectsAnotherOnTrial()
        {
            using (StudioFixture S = new StudioFixture())
            {
                string First = Guid.NewGuid().ToString(), Second = Guid.NewGuid().ToString();
                // The first SetHandHeldIP stores its DeviceID, and a ping after it still gets an
                // answer.
                S.Send(CommandID.SetHandHeldIP, "DeviceID", First);
                S.Send(CommandID.CmdPing);
                Assert.NotNull(S.Expect(CommandID.CmdPing));
                Assert.Equal(First, S.CU.ReadReg("DEVICEID"));

                // A second, different device ID gets no ping answer within the wait of 1500 and
                // does not replace the stored ID.
                S.Send(CommandID.SetHandHeldIP, "DeviceID", Second);
                S.Send(CommandID.CmdPing);
                Assert.Null(S.Expect(CommandID.CmdPing, 1500));
                Assert.Equal(First, S.CU.ReadReg("DEVICEID"));
            }
        }

        [Fact]
        public void Lists_CDDrivesDefaultCDAndProfiles()
        {
            using (StudioFixture S = new StudioFixture())
            {
                // The CD drive list arrives under GetProfilesResponse: "Disabled" with value -1,
                // then drive D with value 0.
                S.Send(CommandID.GetXPlayCDDrives);
                var Drives = S.Expect(CommandID.GetProfilesResponse);
                Assert.Equal(new[] { "Disabled", "D" }, StudioFixture.Names(Drives));
                Assert.Equal(new[] { "-1", "0" }, StudioFixture.Values(Drives));

                // GetProfiles answers with the default CD under SetDefaultCDResponse. It is -1
                // before anything is saved and 0 once SaveSettings stores drive D's value.
                S.Send(CommandID.GetProfiles);
                Assert.Equal("-1", S.Expect(CommandID.SetDefaultCDResponse)[0].ItemValue);
                S.Send(CommandID.SaveSettings, "DefaultCD", "0");
                S.Send(CommandID.GetProfiles);
                Assert.Equal("0", S.Expect(CommandID.SetDefaultCDResponse)[0].ItemValue);

                // Profiles come back under GetCDsResponse, named by the saved row's name and
                // valued by what SaveProfileRow returned.
                string Profile = StudioFixture.SaveProfileRow("Pocket");
                S.Send(CommandID.GetMPProfiles);
                var Profiles = S.Expect(CommandID.GetCDsResponse);
                Assert.Equal(new[] { "Pocket" }, StudioFixture.Names(Profiles));
                Assert.Equal(new[] { Profile }, StudioFixture.Values(Profiles));
            }
        }

        [Fact]
        public void Playlists_AndTheirItems()
        {
            using (StudioFixture S = new StudioFixture())
            {
                S.Send(CommandID.GetCurrentPlayList);
                // The playlists come as a PlayList table whose first row is Favourites, and its
                // PlayListID picks the items table through ExploreCDTree.
                DataTable Lists = Table(S.Expect(CommandID.SendPlayList), "PlayList");
                Assert.Equal("Favourites", Lists.Rows[0]["PlayListName"]);
                S.Send(CommandID.ExploreCDTree, "PlayListID", Lists.Rows[0]["PlayListID"].ToString());
                DataTable Items = Table(S.Expect(CommandID.SendMediaDocument), "Items");
                Assert.Equal(new[] { "one", "two" }, Items.Rows.Cast<DataRow>().Select(r => r["Title"].ToString()));
                // Items follow the playlist's order, and the second one, "two", has the duration
                // text "62".
                Assert.Equal("62", Items.Rows[1]["Duration"]);
            }
        }

        [Fact]
        public void Files_DrivesFolderRootUpAndAMissingFolder()
        {
            using (StudioFixture S = new StudioFixture())
            {
                // The local drive list is a TLookup table, and "/" must be among its lValue
                // entries.
                S.Send(CommandID.GetMyComputerLocalFolders);
                DataTable Drives = Table(S.Expect(CommandID.SendMyComputerFilesAndFolders), "TLookup");
                Assert.Contains("/", Drives.Rows.Cast<DataRow>().Select(r => r["lValue"].ToString()));

                string Music = Path.Combine(S.Dir, "music");
                S.Send(CommandID.GetPlayData, "PlayListID", Music);
                var Rows = Table(S.Expect(CommandID.SendFilesList), "TLookup").Rows.Cast<DataRow>().ToArray();
                // The first four rows are the folder itself, a ".Root." entry, an "..Up.." entry
                // and the subfolder "sub". The Up row's lValue is the parent folder, and files
                // such as one.wav appear by full path.
                Assert.Equal(new[] { Music, ".Root.", "..Up..", "sub" }, Rows.Take(4).Select(r => r["LName"].ToString()));
                Assert.Equal(S.Dir, Rows[2]["lValue"]);
                Assert.Contains(Path.Combine(Music, "one.wav"), Rows.Select(r => r["lValue"].ToString()));

                // "~ROOT~" returns the drive list under the same reply ID as
                // GetMyComputerLocalFolders. A folder that does not exist gives the error "Media
                // not ready."
                S.Send(CommandID.GetPlayData, "PlayListID", "~ROOT~");
                Assert.NotNull(S.Expect(CommandID.SendMyComputerFilesAndFolders));
                S.Send(CommandID.GetPlayData, "PlayListID", Path.Combine(S.Dir, "missing"));
                Assert.Equal("Media not ready.", S.Expect(CommandID.CmdError)[0].ItemValue);
            }
        }

        static string LibraryItem(StudioFixture S, int Index, out string PlayListID)
        {
            // Reads the first playlist and hands back its ID through PlayListID, then returns the
            // ItemID of the item at Index. An Index past the items throws.
            S.Send(CommandID.GetCurrentPlayList);
            PlayListID = Table(S.Expect(CommandID.SendPlayList), "PlayList").Rows[0]["PlayListID"].ToString();
            S.Send(CommandID.ExploreCDTree, "PlayListID", PlayListID);
            return Table(S.Expect(CommandID.SendMediaDocument), "Items").Rows[Index]["ItemID"].ToString();
        }

        [Fact]
        public void Play_LibraryItemPlaylistFileAndFolderStartAndShowMediaInfo()
        {
            using (StudioFixture S = new StudioFixture())
            {
                string PlayListID;
                string ItemID = LibraryItem(S, 1, out PlayListID);
                // Index 1 is "two", so the media info is its title and duration "62". The empty
                // DefaultProfile still lets this audio item start.
                S.Send(CommandID.StartPlayerMedia, "StreamingPort", "8080", "DefaultProfile", "", "ItemID", ItemID);
                Assert.NotNull(S.Expect(CommandID.PlayerPlayResponse));
                Assert.Equal(new[] { "two", "62" }, StudioFixture.Values(S.Expect(CommandID.SendMediaInfo)));

                // A playlist session reports each item in order, one media info per item.
                S.Send(CommandID.StartPlayerPlayList, "StreamingPort", "8080", "DefaultProfile", "", "PlayListID", PlayListID);
                Assert.Equal("one", S.Expect(CommandID.SendMediaInfo)[0].ItemValue);
                Assert.Equal("two", S.Expect(CommandID.SendMediaInfo)[0].ItemValue);

                S.Send(CommandID.StartPlayerMediaFiles, "StreamingPort", "8080", "DefaultProfile", "", "ItemID", Path.Combine(S.Dir, "music", "one.wav"));
                Assert.Equal("one", S.Expect(CommandID.SendMediaInfo)[0].ItemValue);

                // Passing the music folder as PlayListID plays its files like a playlist: "one",
                // then "two".
                S.Send(CommandID.StartPlayerPlayListFiles, "StreamingPort", "8080", "DefaultProfile", "", "PlayListID", Path.Combine(S.Dir, "music"));
                Assert.Equal("one", S.Expect(CommandID.SendMediaInfo)[0].ItemValue);
                Assert.Equal("two", S.Expect(CommandID.SendMediaInfo)[0].ItemValue);

                // The .wmv clip with an empty profile must fail to start, unlike the same clip
                // with an added profile in StudioOptionsTests.
                S.Send(CommandID.StartPlayerMediaFiles, "StreamingPort", "8080", "DefaultProfile", "", "ItemID", Path.Combine(S.Dir, "video", "clip.wmv"));
                Assert.StartsWith("The session could not be started", S.Expect(CommandID.CmdError)[0].ItemValue);
            }
        }

        [Fact]
        public void FileSession_NextPrevPauseStopAndItsEndSendsMediaEnded()
        {
            using (StudioFixture S = new StudioFixture())
            {
                // Session commands sent with no session running get no checked reply, and the
                // IsConnected echo after them shows the connection still answers.
                foreach (CommandID Early in new[] { CommandID.PlayerNextFiles, CommandID.PlayerPrevFiles, CommandID.PlayerPauseFiles, CommandID.PlayerStopFiles, CommandID.PlayerStopAUX })
                    S.Send(Early);
                S.Send(CommandID.IsConnected);
                Assert.NotNull(S.Expect(CommandID.IsConnected));

                // A long item length of 30 keeps items playing through the navigation, so every
                // media info below comes from Next and Prev.
                Environment.SetEnvironmentVariable("XPLAY_WME_FILE_SECONDS", "30");
                S.Send(CommandID.StartPlayerPlayListFiles, "StreamingPort", "8080", "DefaultProfile", "", "PlayListID", Path.Combine(S.Dir, "music"));
                Assert.Equal("one", S.Expect(CommandID.SendMediaInfo)[0].ItemValue);
                S.Send(CommandID.PlayerNextFiles);
                Assert.Equal("two", S.Expect(CommandID.SendMediaInfo)[0].ItemValue);
                S.Send(CommandID.PlayerPrevFiles);
                Assert.Equal("one", S.Expect(CommandID.SendMediaInfo)[0].ItemValue);
                // Prev from the first item wraps around to the last one, "two".
                S.Send(CommandID.PlayerPrevFiles);
                Assert.Equal("two", S.Expect(CommandID.SendMediaInfo)[0].ItemValue);
                S.Send(CommandID.PlayerPauseFiles);
                S.Send(CommandID.PlayerPlayFiles);
                S.Send(CommandID.PlayerStopFiles);
                // After pause, play and stop, no PlayerMediaEnded arrives within the wait of 1000,
                // so a stop does not report an ended item.
                Assert.Null(S.Expect(CommandID.PlayerMediaEnded, 1000));

                // With an item length of 1, a single-file session ends on its own and reports
                // PlayerMediaEnded.
                Environment.SetEnvironmentVariable("XPLAY_WME_FILE_SECONDS", "1");
                S.Send(CommandID.StartPlayerMediaFiles, "StreamingPort", "8080", "DefaultProfile", "", "ItemID", Path.Combine(S.Dir, "music", "one.wav"));
                Assert.NotNull(S.Expect(CommandID.PlayerPlayResponse));
                Assert.NotNull(S.Expect(CommandID.PlayerMediaEnded));

                // Prev from the first item plays the last, "two", which ends the session: "one"
                // does not roll over after it.
                Environment.SetEnvironmentVariable("XPLAY_WME_FILE_SECONDS", "2");
                S.Send(CommandID.StartPlayerPlayListFiles, "StreamingPort", "8080", "DefaultProfile", "", "PlayListID", Path.Combine(S.Dir, "music"));
                Assert.Equal("one", S.Expect(CommandID.SendMediaInfo)[0].ItemValue);
                S.Send(CommandID.PlayerPrevFiles);
                Assert.Equal("two", S.Expect(CommandID.SendMediaInfo)[0].ItemValue);
                // The long wait gives "two" time to end, so a media info for "one" after it would
                // show up here.
                Assert.Null(S.Expect(CommandID.SendMediaInfo, 3500));
            }
        }

        [Fact]
        public void CDSession_StartsOnTheStoredDriveAndFollowsItsTracks()
        {
            using (StudioFixture S = new StudioFixture())
            {
                // Without a stored DefaultCD, the CD session refuses to start. After SaveSettings
                // stores 0, drive D from the drive list, it starts on that drive.
                S.Send(CommandID.StartCDPlayer, "StreamingPort", "8080", "DefaultProfile", "");
                Assert.Equal("No CD drive or audio device is set.", S.Expect(CommandID.CmdError)[0].ItemValue);
                S.Send(CommandID.SaveSettings, "DefaultCD", "0");
                S.Send(CommandID.StartCDPlayer, "StreamingPort", "8080", "DefaultProfile", "");
                Assert.NotNull(S.Expect(CommandID.PlayerPlayResponse));
                // Media info for a track is its name and time text, here Track01 and 00:02, and
                // Next and Prev move by one track.
                Assert.Equal(new[] { "Track01", "00:02" }, StudioFixture.Values(S.Expect(CommandID.SendMediaInfo)));
                S.Send(CommandID.PlayerNext);
                Assert.Equal("Track02", S.Expect(CommandID.SendMediaInfo)[0].ItemValue);
                S.Send(CommandID.PlayerPrev);
                Assert.Equal("Track01", S.Expect(CommandID.SendMediaInfo)[0].ItemValue);
                // A ping answered after PlayerStop shows the stop leaves the connection serving.
                S.Send(CommandID.PlayerStop);
                S.Send(CommandID.CmdPing);
                Assert.NotNull(S.Expect(CommandID.CmdPing));
            }
        }

        [Fact]
        public void TVSession_StartsFromTheStoredSettingsAndChangesChannels()
        {
            using (StudioFixture S = new StudioFixture())
            {
                // No TV settings are stored yet, so the start fails. SaveTV(7) stores channel 7,
                // and the next session starts on it.
                S.Send(CommandID.StartTVPlayer, "StreamingPort", "8080", "DefaultProfile", "");
                Assert.Equal("No TV device is set.", S.Expect(CommandID.CmdError)[0].ItemValue);
                StudioFixture.SaveTV(7);

                S.Send(CommandID.StartTVPlayer, "StreamingPort", "8080", "DefaultProfile", "");
                Assert.NotNull(S.Expect(CommandID.PlayerPlayTVResponse));
                Assert.Equal("Channel 7", S.Expect(CommandID.SendMediaInfo)[0].ItemValue);
                // Channel Next and Prev step by one, and PlayerChannelSet jumps to the value of
                // its Channel item.
                S.Send(CommandID.PlayerChannelNext);
                Assert.Equal("Channel 8", S.Expect(CommandID.SendMediaInfo)[0].ItemValue);
                S.Send(CommandID.PlayerChannelPrev);
                Assert.Equal("Channel 7", S.Expect(CommandID.SendMediaInfo)[0].ItemValue);
                S.Send(CommandID.PlayerChannelSet, "Channel", "12");
                Assert.Equal("Channel 12", S.Expect(CommandID.SendMediaInfo)[0].ItemValue);
                // Here the request ID is also the reply ID, and the names are the TV device's
                // inputs in stored order.
                S.Send(CommandID.CmdTVGetFullListID);
                Assert.Equal(new[] { "Tuner", "Composite" }, StudioFixture.Names(S.Expect(CommandID.CmdTVGetFullListID)));
                S.Send(CommandID.PlayerStopTV);
                // Stopping a TV session reports PlayerMediaEnded, unlike the file session stopped
                // above.
                Assert.NotNull(S.Expect(CommandID.PlayerMediaEnded));
            }
        }

        [Fact]
        public void AUX_ListsSchemaInfoAndPlay()
        {
            using (StudioFixture S = new StudioFixture())
            {
                // SaveAUX stores the schema that the replies below report.
                StudioFixture.SaveAUX();

                S.Send(CommandID.GetActiveStreams);
                // GetActiveStreams answers with the audio devices under
                // GetVideoDeviceListResponse, and GetAudioDeviceList answers with the video
                // devices. Each list starts with "Disabled".
                Assert.Equal(new[] { "Disabled", "Line In" }, StudioFixture.Names(S.Expect(CommandID.GetVideoDeviceListResponse)));
                S.Send(CommandID.GetAudioDeviceList);
                Assert.Equal(new[] { "Disabled", "TV Card" }, StudioFixture.Names(S.Expect(CommandID.GetAudioDeviceListResponse)));
                S.Send(CommandID.GetVideoDeviceList);
                var Names = S.Expect(CommandID.GetActiveStreamsResponse);
                Assert.Equal(new[] { "Camera" }, StudioFixture.Names(Names));
                // Naming a video device returns its input indexes 0 and 1, and an unknown name
                // gives CmdError.
                S.Send(CommandID.CHANGEVSOURCEBYNAME, "VSOURCENAME", "TV Card");
                Assert.Equal(new[] { "0", "1" }, StudioFixture.Values(S.Expect(CommandID.GetVideoInputListResponse)));
                S.Send(CommandID.CHANGEVSOURCEBYNAME, "VSOURCENAME", "No Such Card");
                Assert.NotNull(S.Expect(CommandID.CmdError));
                // The schema's value from the list selects it, and the reply gives its video
                // device, audio device and input.
                S.Send(CommandID.SetAuxSource, "AUXNAME", Names[0].ItemValue);
                Assert.Equal(new[] { "TV Card", "Line In", "1" }, StudioFixture.Values(S.Expect(CommandID.PlayerStopAUXResponse)));

                // An audio source alone is enough to start an AUX session, while with no source at
                // all the start fails with an error.
                S.Send(CommandID.StartAUXPlayer, "StreamingPort", "8080", "DefaultProfile", "", "AUXVSOURCE", "", "AUXASOURCE", "Line In", "AUXVINPUT", "");
                Assert.NotNull(S.Expect(CommandID.PlayerPlayResponse));
                S.Send(CommandID.PlayerStopAUX);
                S.Send(CommandID.StartAUXPlayer, "StreamingPort", "8080", "DefaultProfile", "", "AUXVSOURCE", "", "AUXASOURCE", "", "AUXVINPUT", "");
                Assert.Equal("No AUX device is chosen.", S.Expect(CommandID.CmdError)[0].ItemValue);
            }
        }

        [Fact]
        public void VolumeInfo_LabelsEveryLogicalDriveAndRefusesAFolder()
        {
            // Every logical drive, made into a file URI, must have a non-empty label, while a
            // plain folder such as the temp path throws InvalidVolumeException.
            foreach (string Drive in Directory.GetLogicalDrives())
                Assert.False(string.IsNullOrEmpty(new Com.Beltetro.RD.CommonUtils.Base.VolumeInfo(new Uri(new Uri("file:///"), Drive)).Label));
            Assert.Throws<InvalidVolumeException>(() => new Com.Beltetro.RD.CommonUtils.Base.VolumeInfo(new Uri(Path.GetTempPath())));
        }
    }
}
