/*
 * Builds a temporary Studio environment for the tests. It creates media, CD and capture-device
 * folders under a fresh temp folder, sets environment variables that point the Studio at them, and
 * writes settings into the XPlayStudio store. With Start, it then runs an EventsManager on its own
 * port and connects a secure client. Send and Expect turn commands into CommandBuilder XML and
 * back over that client. The static helpers write profile, TV and AUX rows through
 * DatabaseRoutines, and Dispose stops the server and disconnects the client.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using Com.Beltetro.RD.Common;
using Com.Beltetro.RD.Core.CommonUtils;
using Com.Beltetro.RD.Core.Communcations;
using Com.Beltetro.RD.XPlayStudio;
using static Com.Beltetro.RD.XPlayCommander.XPlayCommands;

namespace XPlay.Tests
{
    /// <summary>
    /// A Studio (EventsManager on 127.0.0.1) with a media library, a CD drive and two capture
    /// devices of its own, and a secure client of it.
    /// </summary>
    public class StudioFixture : IDisposable
    {
        /// <summary>
        /// A unique folder per fixture, named from a GUID in N form.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "xplay-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Taken from the same counter as CommunicationsTests, so a fixture's port never matches a
        /// test server's port in the same run.
        /// </summary>
        public readonly int Port = Interlocked.Increment(ref CommunicationsTests.NextPort);
        public readonly CommonUtilsClass CU = new CommonUtilsClass();
        public readonly ComunicatorSXClass Server = new ComunicatorSXClass();
        /// <summary>
        /// Stays null when the fixture is built with Start false.
        /// </summary>
        public readonly EventsManager Manager;
        /// <summary>
        /// Settable, so a test can swap in its own client; Send and Expect use whichever client is
        /// set.
        /// </summary>
        public ComunicatorSXClass Client;

        public StudioFixture() : this(true)
        {
        }

        public StudioFixture(bool Start)
        {
            Directory.CreateDirectory(Path.Combine(Dir, "lib"));
            Directory.CreateDirectory(Path.Combine(Dir, "music", "sub"));
            Directory.CreateDirectory(Path.Combine(Dir, "cd", "D"));
            // The folders hold music files of 3 s and 62 s, a non-media text file, a WMV clip and
            // two 2 s CD tracks. The playlist refers to the music by paths relative to lib.
            Wave(Path.Combine(Dir, "music", "one.wav"), 3);
            Wave(Path.Combine(Dir, "music", "two.wav"), 62);
            Directory.CreateDirectory(Path.Combine(Dir, "video"));
            File.WriteAllText(Path.Combine(Dir, "video", "clip.wmv"), "video");
            File.WriteAllText(Path.Combine(Dir, "music", "notes.txt"), "not media");
            Wave(Path.Combine(Dir, "cd", "D", "Track01.wav"), 2);
            Wave(Path.Combine(Dir, "cd", "D", "Track02.wav"), 2);
            File.WriteAllText(Path.Combine(Dir, "lib", "Favourites.m3u"), "../music/one.wav\n../music/two.wav\n");
            // Environment variables are process-wide. With parallel runs turned off for the
            // assembly, one fixture's values hold until the next fixture sets them.
            Environment.SetEnvironmentVariable("XPLAY_WMP_LIBRARY", Path.Combine(Dir, "lib"));
            Environment.SetEnvironmentVariable("XPLAY_WMP_CDROM", Path.Combine(Dir, "cd"));
            // Two capture devices: the TV Card video device with the inputs Tuner and Composite,
            // and the Line In audio device. SaveTV and SaveAUX refer to them by these names.
            Environment.SetEnvironmentVariable("XPLAY_WME_DEVICES", "video:TV Card=Tuner,Composite;audio:Line In");
            Environment.SetEnvironmentVariable("XPLAY_WME_FILE_SECONDS", "1");

            CU.REG_KEY = "XPlayStudio";
            // Clears these values, so each fixture starts without anything earlier fixtures stored
            // under them.
            foreach (string Name in new[] { "ISIP", "CDDrive", "DEVICEID", "SERIAL_NUMBER", "KEY1" }) CU.DeleteReg(Name);
            CU.SaveReg("ServerName", "127.0.0.1");
            CU.SaveReg("ServerPort", Port);
            CU.SaveReg("DBPath", Path.Combine(Dir, "db.xml"));
            // Without Start, only files, variables and settings exist; the caller starts the
            // Studio itself.
            if (!Start) return;
            Manager = new EventsManager(Server);
            Manager.StartServer();
            Client = Connect();
        }

        public ComunicatorSXClass Connect()
        {
            ComunicatorSXClass C = new ComunicatorSXClass();
            C.SecurityEnabled = true;
            C.SystemType = OSType.winCE;
            // The key comes from SecureKey in the store, with its dashes removed. ReadReg gives
            // null for a missing name, so this line throws unless the Studio has already stored
            // the key.
            C.UserKey = CU.ReadReg("SecureKey").ToString().Replace("-", "");
            // A failed connect throws here, so the constructor fails instead of producing a
            // fixture without a client.
            if (!C.ConnectToHostByIP("127.0.0.1", Port)) throw new InvalidOperationException("The Studio does not answer.");
            return C;
        }

        /// <summary>Stores a profile row only, and returns its ProfileID.</summary>
        public static string SaveProfileRow(string Name)
        {
            var DB = new DatabaseRoutines();
            var Row = DB.XPlayStudioDS.ProfileInfo.NewProfileInfoRow();
            // IDs are stored as GUID strings in B form, with braces.
            Row.ProfileID = Guid.NewGuid().ToString("B");
            Row.Name = Name;
            DB.SaveRecord(Row);
            return Row.ProfileID;
        }

        /// <summary>Adds a profile, its file and its row, through the encoder core.</summary>
        public static Guid AddProfile()
        {
            EncoderCore.ProfileInfo Profile = new EncoderCore.ProfileInfo();
            Profile.ProfileID = Guid.NewGuid();
            Profile.Name = "Test";
            // Returns the ProfileID that EncoderCore.AddProfile hands back.
            return new EncoderCore(new EncoderCore.SessionInfo()).AddProfile(Profile);
        }

        /// <summary>TV settings on the capture card's tuner, without audio.</summary>
        public static void SaveTV(short Channel)
        {
            var DB = new DatabaseRoutines();
            var TV = DB.SelectTVInfo();
            TV.TVInfoID = Guid.NewGuid().ToString("B");
            TV.SourceVideo = "TV Card";
            TV.TVChannel = Channel;
            TV.TVInputSource = 0;
            DB.SaveRecord(TV);
        }

        /// <summary>An AUX schema "Camera": the capture card's second input and the line in.</summary>
        public static void SaveAUX()
        {
            var DB = new DatabaseRoutines();
            var Row = DB.XPlayStudioDS.AUXInfo.NewAUXInfoRow();
            Row.AUXID = Guid.NewGuid().ToString("B");
            Row.Name = "Camera";
            Row.SourceVideo = "TV Card";
            Row.SourceAudio = "Line In";
            Row.InputSource = "1";
            DB.SaveRecord(Row);
        }

        /// <summary>
        /// Writes a canonical PCM WAV of silence at 8 kHz, mono, 8 bit, so the data takes 8000
        /// bytes a second. For 3 s the data chunk is 24000 bytes and the RIFF size is 36 + 24000 =
        /// 24036; the 36 covers WAVE, the fmt chunk and the data header.
        /// </summary>
        public static void Wave(string FileName, int Seconds)
        {
            using (BinaryWriter W = new BinaryWriter(File.Create(FileName)))
            {
                // Each char array is written as one byte per character, since BinaryWriter's
                // default UTF-8 encoding does that for ASCII.
                W.Write(new[] { 'R', 'I', 'F', 'F' }); W.Write(36 + 8000 * Seconds);
                W.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' }); W.Write(16); W.Write((short)1); W.Write((short)1);
                W.Write(8000); W.Write(8000); W.Write((short)1); W.Write((short)8);
                W.Write(new[] { 'd', 'a', 't', 'a' }); W.Write(8000 * Seconds); W.Write(new byte[8000 * Seconds]);
            }
        }

        /// <summary>
        /// Builds one command that holds one item per name and value pair. An odd number of strings
        /// makes the last pair read past the array and throw.
        /// </summary>
        public void Send(CommandID Command, params string[] NamesAndValues)
        {
            CommandBuilder CB = new CommandBuilder((int)Command);
            for (int i = 0; i < NamesAndValues.Length; i += 2)
                CB.AddItem(CB.GetLastCommandID, NamesAndValues[i], NamesAndValues[i + 1]);
            MessageClass Msg = new MessageClass(MessageType.AppCommand);
            Msg.SendMessage(CB.CommandXML);
            Client.WriteQueue.Enqueue(Msg);
        }

        /// <summary>
        /// The items of the next command of that number from the Studio; others before it are
        /// dropped. Null when none comes in time.
        /// </summary>
        public dsCommand.ComItemRow[] Expect(CommandID Command, int Milliseconds = 8000)
        {
            DateTime End = DateTime.Now.AddMilliseconds(Milliseconds);
            MessageClass Msg;
            // Each wait gets only the time left, at least 1 ms, so the whole loop keeps to one
            // deadline.
            while ((Msg = CommunicationsTests.Wait(Client, (int)Math.Max(1, (End - DateTime.Now).TotalMilliseconds))) != null)
            {
                CommandBuilder CB = new CommandBuilder(Msg.ReadMessage());
                if (CB.GetCommand[0].ComType == (int)Command)
                    return CB.GetComItemByID(CB.GetLastCommandID);
            }
            return null;
        }

        public static string[] Names(dsCommand.ComItemRow[] Items)
        {
            return Array.ConvertAll(Items, I => I.ItemName);
        }

        public static string[] Values(dsCommand.ComItemRow[] Items)
        {
            return Array.ConvertAll(Items, I => I.ItemValue);
        }

        public void Dispose()
        {
            // Manager is null when the fixture is built without Start, and Client may be null then
            // too.
            if (Manager != null) Manager.StopServer();
            if (Client != null) Client.DisconnectHosts();
        }
    }
}
