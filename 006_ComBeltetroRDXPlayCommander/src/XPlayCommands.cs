/*
 * Names the values that this code's messages are built from: string keys for item-table fields and
 * auxiliary-source settings, a numbered command set, and a two-value status. Everything sits
 * inside one class as constants and nested enums, so there is no state or call order to respect.
 * Each command number can carry several names, so code written against different naming schemes
 * still meets on the same integer.
 */
namespace Com.Beltetro.RD.XPlayCommander
{
    /// <summary>
    /// Holds only constants and nested enums, with no fields or methods of its own.
    /// </summary>
    public class XPlayCommands
    {
        /// <summary>
        /// These are const, so their text is copied into each calling assembly when it compiles; a
        /// changed value reaches an assembly only once that assembly is rebuilt.
        /// </summary>
        public const string ITEM_TABLE_ITEMNAME_PORT = "StreamingPort";
        public const string ITEM_TABLE_ITEMNAME_DEFAULTPROFILE = "DefaultProfile";
        public const string ITEM_TABLE_ITEMNAME_ITEMID = "ItemID";
        public const string ITEM_TABLE_ITEMNAME_PLAYLISTID = "PlayListID";
        public const string ITEM_TABLE_ITEMNAME_CHANNEL = "Channel";
        /// <summary>
        /// From here the keys are written in upper case, unlike the item-table names above, so a
        /// lookup must use exactly this casing if the comparison is ordinal.
        /// </summary>
        public const string VIDEO_SOURCE_NAME = "VSOURCENAME";
        public const string AUX_NAME = "AUXNAME";
        public const string AUX_VSOURCE = "AUXVSOURCE";
        public const string AUX_ASOURCE = "AUXASOURCE";
        public const string AUX_VINPUT = "AUXVINPUT";

        /// <summary>
        /// Only the first name of each group takes a new number; the names after it repeat that
        /// number with "= X". A switch on this type may use just one name per number, since two
        /// labels with one constant will not compile. For a number with several names,
        /// Enum.ToString and Enum.GetName may return any of them, while Enum.Parse accepts every
        /// one.
        /// </summary>
        public enum CommandID
        {
            /// <summary>
            /// No member sets a number directly, so the chain counts up from 0: this group is 0,
            /// GetCDList becomes 1 because its predecessor GetSecurityKey is 0, and GetProfileList
            /// becomes 2. Adding a new first-name anywhere above the end moves every later number
            /// up by one.
            /// </summary>
            GetSecureKeyFromServer,
            CmdGetSecurityKey = GetSecureKeyFromServer,
            GetSecurityKey = GetSecureKeyFromServer,
            GetCDList,
            CmdGetCDList = GetCDList,
            GetXPlayCDDrives = GetCDList,
            GetProfilesResponse = GetCDList,
            GetProfileList,
            CmdGetProfileList = GetProfileList,
            GetMPProfiles = GetProfileList,
            GetCDsResponse = GetProfileList,
            SetCDDrive,
            CmdSetCDList = SetCDDrive,
            SaveSettings = SetCDDrive,
            EncryptionTest,
            GetDefaultCD,
            CmdCDGetDefault = GetDefaultCD,
            GetProfiles = GetDefaultCD,
            SetDefaultCDResponse = GetDefaultCD,
            CDSTART,
            CmdCDPlay = CDSTART,
            StartCDPlayer = CDSTART,
            CDCPLAY,
            CmdCDSearch = CDCPLAY,
            PlayerPlay = CDCPLAY,
            CDCSTOP,
            CmdCDStop = CDCSTOP,
            PlayerStop = CDCSTOP,
            CDCNEXTTR,
            CmdCDNext = CDCNEXTTR,
            PlayerNext = CDCNEXTTR,
            CDCPREVTR,
            CmdCDPrev = CDCPREVTR,
            PlayerPrev = CDCPREVTR,
            CDCVOLUMEDOWN,
            CDCVOLUMEUP,
            CDCHIDEPANEL,
            CDCPAUSE,
            CmdCDPause = CDCPAUSE,
            PlayerPause = CDCPAUSE,
            CDSessionStatus,
            GetPlayListTopLevel,
            CmdGetPlayListToplevel = GetPlayListTopLevel,
            GetCurrentPlayList = GetPlayListTopLevel,
            SendPlayList = GetPlayListTopLevel,
            GetPlayListItems,
            CmdGetPlayListItems = GetPlayListItems,
            ExploreCDTree = GetPlayListItems,
            SendMediaDocument = GetPlayListItems,
            GetPlayList,
            CmdGetPlayList = GetPlayList,
            PlayPlayList,
            CmdPlayPlayList = PlayPlayList,
            StartPlayerPlayList = PlayPlayList,
            PlayFile,
            CmdPlayFile = PlayFile,
            StartPlayerMedia = PlayFile,
            StatusPlayList,
            StartNonTVPlay,
            PlayerPlayResponse = StartNonTVPlay,
            StartTVPlay,
            CmdStartTVSchema = StartTVPlay,
            PlayerPlayTVResponse = StartTVPlay,
            ShowMediaInfo,
            SendMediaInfo = ShowMediaInfo,
            GetwMediaInfoCD,
            CmdGetCurrentCDTitleID = GetwMediaInfoCD,
            GetMediaInfoFile,
            CmdGetCurrentFileNameID = GetMediaInfoFile,
            MediaEnded,
            CmdTrialIsOver = MediaEnded,
            PlayerMediaEnded = MediaEnded,
            /// <summary>
            /// None and its aliases are 28, not 0. An unset CommandID field or default(CommandID)
            /// therefore reads as GetSecureKeyFromServer rather than as None.
            /// </summary>
            None,
            CmdNothing = None,
            Unknown = None,
            CommandFilePlay,
            CmdFilesPlay_UnPause = CommandFilePlay,
            PlayerPlayFiles = CommandFilePlay,
            CommandFilePause,
            CmdFilesPlay_Pause = CommandFilePause,
            PlayerPauseFiles = CommandFilePause,
            CommandFileNext,
            CmdFilesPlay_Next = CommandFileNext,
            PlayerNextFiles = CommandFileNext,
            CommandFilePrev,
            CmdFilesPlay_Prev = CommandFilePrev,
            PlayerPrevFiles = CommandFilePrev,
            CommandFileStop,
            CmdFilesPlay_Stop = CommandFileStop,
            PlayerStopFiles = CommandFileStop,
            CommandAUXStop,
            CmdAuxStop = CommandAUXStop,
            PlayerStopAUX = CommandAUXStop,
            CommandAUXPlay,
            CmdAuxPlay = CommandAUXPlay,
            StartAUXPlayer = CommandAUXPlay,
            CommandAUXPause,
            CmdAuxPause = CommandAUXPause,
            PlayerPauseAUX = CommandAUXPause,
            CommandTVPlay,
            CmdTVGetCurrentSchemaID = CommandTVPlay,
            StartTVPlayer = CommandTVPlay,
            CommandTVStop,
            CmdStopEncoder = CommandTVStop,
            PlayerStopTV = CommandTVStop,
            CommandTVNext,
            CmdTVUp = CommandTVNext,
            PlayerChannelNext = CommandTVNext,
            CommandTVPrev,
            CmdTVDown = CommandTVPrev,
            PlayerChannelPrev = CommandTVPrev,
            CommandTVChannel,
            CmdTVGetChannel = CommandTVChannel,
            PlayerChannelSet = CommandTVChannel,
            SetDeviceID,
            CmdValidateIsTrialWin = SetDeviceID,
            SetHandHeldIP = SetDeviceID,
            GetFilesFirst,
            CmdFilesGetInRootTree = GetFilesFirst,
            GetMyComputerLocalFolders = GetFilesFirst,
            SendMyComputerFilesAndFolders = GetFilesFirst,
            GetIntoFolder,
            CmdFilesGetInFolder = GetIntoFolder,
            GetPlayData = GetIntoFolder,
            SendFilesList = GetIntoFolder,
            GetFileInfo,
            ShowMessage,
            CmdExitAppMessage = ShowMessage,
            ShowError,
            CmdError = ShowError,
            PlayFileHDrive,
            CmdPrivPlayFile = PlayFileHDrive,
            StartPlayerMediaFiles = PlayFileHDrive,
            PlayFolderHDrive,
            CmdPrivPlayPlayList = PlayFolderHDrive,
            StartPlayerPlayListFiles = PlayFolderHDrive,
            GetAUXSchemaName,
            CmdAuxGetSchemaID = GetAUXSchemaName,
            GetVideoDeviceList = GetAUXSchemaName,
            GetActiveStreamsResponse = GetAUXSchemaName,
            GetVideoSource,
            CmdAuxGetVideoSourceID = GetVideoSource,
            GetAudioDeviceList = GetVideoSource,
            GetAudioDeviceListResponse = GetVideoSource,
            GetAudioSource,
            CmdAuxGetAudioSourceID = GetAudioSource,
            GetActiveStreams = GetAudioSource,
            GetVideoDeviceListResponse = GetAudioSource,
            GetVideoInput,
            CmdAuxGetVideoInputID = GetVideoInput,
            CHANGEVSOURCEBYNAME = GetVideoInput,
            GetVideoInputListResponse = GetVideoInput,
            GetAUXSchemaInfo,
            CmdAuxGetSchemaInformation = GetAUXSchemaInfo,
            SetAuxSource = GetAUXSchemaInfo,
            PlayerStopAUXResponse = GetAUXSchemaInfo,
            NewConnectionStarted,
            SendUserInfo = NewConnectionStarted,
            // Appended after NewConnectionStarted, so the numbers above stay as they are.
            CmdPing,
            IsConnected = CmdPing,
            CmdTVGetFullListID,
            PlayerEndError,
            SendError,
            /// <summary>
            /// The last number in the chain is 60: CmdTVGetFullListID is 57, PlayerEndError 58,
            /// SendError 59, and this one 60.
            /// </summary>
            SendStreamingError
        }

        /// <summary>
        /// The Commander's names for the two message commands, with the numbers of ShowMessage and
        /// ShowError.
        /// </summary>
        public enum CommandID1
        {
            /// <summary>
            /// SendMessage is 46 and SendErrorString is 47. Moving between the two enums needs an
            /// explicit cast, and (CommandID)CommandID1.SendMessage equals ShowMessage, which is
            /// also CmdExitAppMessage.
            /// </summary>
            SendMessage = CommandID.ShowMessage,
            SendErrorString = CommandID.ShowError
        }

        /// <summary>
        /// OK is 0 and ERROR is 1, so an unset StatusID reads as OK.
        /// </summary>
        public enum StatusID
        {
            OK,
            ERROR
        }
    }
}
