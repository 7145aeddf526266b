// Stand-in for Windows Media Player (WMPLib), which this machine lacks: the members the Studio
// calls, over files. It plays nothing; it keeps the current playlist and item.
// Settings (environment):
//   XPLAY_WMP_LIBRARY  a folder of playlists: each *.m3u file lists media files, one a line
//   XPLAY_WMP_CDROM    a folder of CD drives: each folder in it is a drive, its files the tracks
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WMPLib
{
    /// <summary>
    /// Library and CD lists are read from disk again on every call, not kept by a running player.
    /// PlaylistChange and MediaChange are never raised in this stub, unlike Windows Media Player.
    /// </summary>
    public enum WMPPlaylistChangeEventType { wmplcUnknown = 0 }

    public delegate void _WMPOCXEvents_PlaylistChangeEventHandler(object Playlist, WMPPlaylistChangeEventType change);
    public delegate void _WMPOCXEvents_MediaChangeEventHandler(object Item);
    public delegate void _WMPOCXEvents_CurrentItemChangeEventHandler(object pdispMedia);

    public interface IWMPMedia
    {
        string name { get; }
        string durationString { get; }
        string getItemInfo(string bstrItemName);
    }

    /// <summary>A media file, or a playlist as an item of the library.</summary>
    internal class Media : IWMPMedia
    {
        private static readonly string[] AudioTypes = { ".mp3", ".wma", ".wav", ".ogg", ".flac", ".m4a", ".cda" };
        private static readonly string[] VideoTypes = { ".wmv", ".avi", ".mp4", ".mpg", ".mpeg", ".mkv", ".mov", ".asf" };
        private readonly string Path;
        private readonly string MediaType;

        public Media(string Path, string Name, string MediaType)
        {
            this.Path = Path;
            this.name = Name;
            this.MediaType = MediaType;
        }

        public static Media FromFile(string Path)
        {
            string Ext = System.IO.Path.GetExtension(Path).ToLowerInvariant();
            string Type = AudioTypes.Contains(Ext) ? "audio" : VideoTypes.Contains(Ext) ? "video" : "";
            return new Media(Path, System.IO.Path.GetFileNameWithoutExtension(Path), Type);
        }

        public string name { get; private set; }

        /// <summary>Known for WAV files only, from their header.</summary>
        private int Seconds
        {
            get
            {
                try
                {
                    using (BinaryReader R = new BinaryReader(File.OpenRead(Path)))
                    {
                        // Unlike Windows Media Player, which reads the real duration of any media
                        // it knows, this reads the byte rate at offset 28 and counts every byte
                        // after the first 44 as sound. For example, 176400 bytes a second in a
                        // 529244-byte file gives (529244 - 44) / 176400 = 3 seconds.
                        R.BaseStream.Seek(28, SeekOrigin.Begin);
                        int BytesPerSecond = R.ReadInt32();
                        return System.IO.Path.GetExtension(Path).ToLowerInvariant() == ".wav" && BytesPerSecond > 0 ? (int)((R.BaseStream.Length - 44) / BytesPerSecond) : -1;
                    }
                }
                catch (Exception)
                {
                    return -1;
                }
            }
        }

        public string durationString
        {
            get { int S = Seconds; return S < 0 ? "" : string.Format("{0:00}:{1:00}", S / 60, S % 60); }
        }

        public string getItemInfo(string bstrItemName)
        {
            switch (bstrItemName)
            {
                case "MediaType": return MediaType;
                case "Title": return name;
                case "SourceURL": return Path;
                case "Duration": int S = Seconds; return S < 0 ? "" : S.ToString();
                case "FileSize": return File.Exists(Path) ? new FileInfo(Path).Length.ToString() : "";
                default: return "";
            }
        }
    }

    public interface IWMPPlaylist
    {
        int count { get; }
        string name { get; }
        IWMPMedia this[int lIndex] { get; }
    }

    internal class Playlist : IWMPPlaylist
    {
        public readonly List<IWMPMedia> Items;
        public Playlist(string Name, IEnumerable<IWMPMedia> Items) { name = Name; this.Items = Items.ToList(); }
        public int count { get { return Items.Count; } }
        public string name { get; private set; }
        public IWMPMedia this[int lIndex] { get { return Items[lIndex]; } }

        /// <summary>A *.m3u file: its lines name media files, relative to its folder or rooted.</summary>
        public static Playlist FromFile(string PlaylistFile)
        {
            string Folder = Path.GetDirectoryName(PlaylistFile);
            return new Playlist(Path.GetFileNameWithoutExtension(PlaylistFile), File.ReadAllLines(PlaylistFile)
                .Select(l => l.Trim()).Where(l => l != "" && !l.StartsWith("#"))
                .Select(l => (IWMPMedia)Media.FromFile(Path.Combine(Folder, l))));
        }
    }

    public interface IWMPPlaylistArray
    {
        int count { get; }
        IWMPPlaylist Item(int lIndex);
    }

    internal class PlaylistArray : IWMPPlaylistArray
    {
        private readonly List<IWMPPlaylist> Lists;
        public PlaylistArray(IEnumerable<IWMPPlaylist> Lists) { this.Lists = Lists.ToList(); }
        public int count { get { return Lists.Count; } }
        public IWMPPlaylist Item(int lIndex) { return Lists[lIndex]; }
    }

    public interface IWMPMediaCollection
    {
        IWMPPlaylist getByAttribute(string bstrAttribute, string bstrValue);
    }

    public interface IWMPPlaylistCollection
    {
        IWMPPlaylistArray getByName(string bstrName);
    }

    /// <summary>The playlists of the library folder.</summary>
    internal class Library : IWMPMediaCollection, IWMPPlaylistCollection
    {
        private static IEnumerable<Playlist> All()
        {
            string Folder = Environment.GetEnvironmentVariable("XPLAY_WMP_LIBRARY");
            if (string.IsNullOrEmpty(Folder) || !Directory.Exists(Folder)) return new Playlist[0];
            return Directory.GetFiles(Folder, "*.m3u").OrderBy(f => f).Select(Playlist.FromFile);
        }

        public IWMPPlaylist getByAttribute(string bstrAttribute, string bstrValue)
        {
            if (bstrAttribute == "MediaType" && bstrValue == "playlist")
                return new Playlist(bstrValue, All().Select(p => (IWMPMedia)new Media(null, p.name, "playlist")));
            return new Playlist(bstrValue, All().SelectMany(p => p.Items).Where(m => m.getItemInfo(bstrAttribute) == bstrValue));
        }

        public IWMPPlaylistArray getByName(string bstrName)
        {
            return new PlaylistArray(All().Where(p => p.name == bstrName));
        }
    }

    public interface IWMPCdrom
    {
        string driveSpecifier { get; }
        IWMPPlaylist Playlist { get; }
    }

    internal class Cdrom : IWMPCdrom
    {
        private readonly string Folder;
        public Cdrom(string Folder) { this.Folder = Folder; }
        public string driveSpecifier { get { return Path.GetFileName(Folder); } }

        public IWMPPlaylist Playlist
        {
            get { return new Playlist(driveSpecifier, Directory.GetFiles(Folder).OrderBy(f => f).Select(f => (IWMPMedia)Media.FromFile(f))); }
        }
    }

    public interface IWMPCdromCollection
    {
        int count { get; }
        IWMPCdrom Item(int lIndex);
        IWMPCdrom getByDriveSpecifier(string bstrDriveSpecifier);
    }

    /// <summary>The drives of the CD folder.</summary>
    internal class CdromCollection : IWMPCdromCollection
    {
        private static List<Cdrom> All()
        {
            string Folder = Environment.GetEnvironmentVariable("XPLAY_WMP_CDROM");
            if (string.IsNullOrEmpty(Folder) || !Directory.Exists(Folder)) return new List<Cdrom>();
            return Directory.GetDirectories(Folder).OrderBy(f => f).Select(f => new Cdrom(f)).ToList();
        }

        public int count { get { return All().Count; } }
        public IWMPCdrom Item(int lIndex) { return All()[lIndex]; }

        public IWMPCdrom getByDriveSpecifier(string bstrDriveSpecifier)
        {
            return All().First(c => c.driveSpecifier == bstrDriveSpecifier);
        }
    }

    public interface IWMPDVD
    {
        bool get_isAvailable(string bstrItem);
        void resume();
        void titleMenu();
        void topMenu();
    }

    /// <summary>No DVD drive: nothing is available.</summary>
    internal class Dvd : IWMPDVD
    {
        /// <summary>
        /// This always gives false, whatever any drive holds, where Windows Media Player answers
        /// from the disc in the drive.
        /// </summary>
        public bool get_isAvailable(string bstrItem) { return false; }
        public void resume() { throw new InvalidOperationException("No DVD."); }
        public void titleMenu() { throw new InvalidOperationException("No DVD."); }
        public void topMenu() { throw new InvalidOperationException("No DVD."); }
    }

    /// <summary>
    /// Keeps the current playlist and item; play, next and previous raise CurrentItemChange. Pause,
    /// stop and the fast modes have nothing to do, as nothing plays.
    /// </summary>
    public class WindowsMediaPlayerClass
    {
        private IWMPPlaylist Current = new Playlist("", new IWMPMedia[0]);
        private int Index = -1;

        public event _WMPOCXEvents_PlaylistChangeEventHandler PlaylistChange;
        public event _WMPOCXEvents_MediaChangeEventHandler MediaChange;
        public event _WMPOCXEvents_CurrentItemChangeEventHandler CurrentItemChange;

        public IWMPMediaCollection mediaCollection { get { return new Library(); } }
        public IWMPPlaylistCollection playlistCollection { get { return new Library(); } }
        public IWMPCdromCollection cdromCollection { get { return new CdromCollection(); } }
        public IWMPDVD dvd { get { return new Dvd(); } }

        public IWMPPlaylist currentPlaylist
        {
            get { return Current; }
            set { Current = value; Index = -1; }
        }

        public string URL
        {
            get { return currentItem != null ? currentItem.getItemInfo("SourceURL") : ""; }
            set { currentPlaylist = new Playlist(value, new IWMPMedia[] { Media.FromFile(value) }); GoTo(0); }
        }

        public IWMPMedia currentMedia { get { return currentItem; } }

        public IWMPMedia currentItem
        {
            get { return Index >= 0 && Index < Current.count ? Current[Index] : null; }
        }

        public void play()
        {
            if (Current.count == 0) throw new InvalidOperationException("Nothing to play.");
            if (Index < 0) GoTo(0);
        }

        public void pause() { }
        public void resume() { play(); }
        public void stop() { }
        public void next() { GoTo((Index + 1) % Math.Max(1, Current.count)); }
        public void previous() { GoTo((Index + Current.count - 1) % Math.Max(1, Current.count)); }
        public void step(int lStep) { GoTo(Math.Max(0, Math.Min(Current.count - 1, Index + lStep))); }
        public void fastForward() { }
        public void fastReverse() { }

        private void GoTo(int NewIndex)
        {
            if (Current.count == 0) return;
            Index = NewIndex;
            CurrentItemChange?.Invoke(Current[Index]);
        }
    }
}
