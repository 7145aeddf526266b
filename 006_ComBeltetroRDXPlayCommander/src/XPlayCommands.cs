namespace Com.Beltetro.RD.XPlayCommander
{
    public class XPlayCommands
    {
        /// <summary>
        /// Each const value is copied into every assembly that uses it when that assembly is
        /// compiled, so changing one of these strings only takes effect in callers once they are
        /// rebuilt.
        /// </summary>
        public const string ITEM_TABLE_ITEMNAME_PORT = "StreamingPort";
        public const string ITEM_TABLE_ITEMNAME_DEFAULTPROFILE = "DefaultProfile";
        public const string ITEM_TABLE_ITEMNAME_ITEMID = "ItemID";
        public const string ITEM_TABLE_ITEMNAME_PLAYLISTID = "PlayListID";
        public const string ITEM_TABLE_ITEMNAME_CHANNEL = "Channel";
        public const string VIDEO_SOURCE_NAME = "VSOURCENAME";
        public const string AUX_NAME = "AUXNAME";
        public const string AUX_VSOURCE = "AUXVSOURCE";
        public const string AUX_ASOURCE = "AUXASOURCE";
        public const string AUX_VINPUT = "AUXVINPUT";

        /// <summary>
        /// Members have no explicit values, so each one's number comes from its position, counting
        /// from 0. Inserting or reordering a member shifts every later number.
        /// </summary>
        public enum CommandID
        {
            GetSecureKeyFromServer,
            GetCDList,
            GetProfileList,
            SetCDDrive,
            EncryptionTest,
            GetDefaultCD,
            CDSTART,
            CDCPLAY,
            CDCSTOP,
            CDCNEXTTR,
            CDCPREVTR,
            CDCVOLUMEDOWN,
            CDCVOLUMEUP,
            CDCHIDEPANEL,
            CDCPAUSE,
            CDSessionStatus,
            GetPlayListTopLevel,
            GetPlayListItems,
            GetPlayList,
            PlayPlayList,
            PlayFile,
            StatusPlayList,
            StartNonTVPlay,
            StartTVPlay,
            ShowMediaInfo,
            GetwMediaInfoCD,
            GetMediaInfoFile,
            MediaEnded,
            /// <summary>
            /// None is 28, not 0. An unset CommandID is GetSecureKeyFromServer, not None.
            /// </summary>
            None,
            CommandFilePlay,
            CommandFilePause,
            CommandFileNext,
            CommandFilePrev,
            CommandFileStop,
            CommandAUXStop,
            CommandAUXPlay,
            CommandAUXPause,
            CommandTVPlay,
            CommandTVStop,
            CommandTVNext,
            CommandTVPrev,
            CommandTVChannel,
            SetDeviceID,
            GetFilesFirst,
            GetIntoFolder,
            GetFileInfo,
            ShowMessage,
            ShowError,
            PlayFileHDrive,
            PlayFolderHDrive,
            GetAUXSchemaName,
            GetVideoSource,
            GetAudioSource,
            GetVideoInput,
            GetAUXSchemaInfo,
            NewConnectionStarted
        }
        ;

        /// <summary>
        /// OK is 0, so an unset StatusID reads as OK.
        /// </summary>
        public enum StatusID
        {
            OK,
            ERROR
        }
    }
}
