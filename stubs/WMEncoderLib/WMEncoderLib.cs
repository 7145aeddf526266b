// Stand-in for Windows Media Encoder (WMEncoderLib), which this machine lacks: the members the
// Studio calls, doing the encoder's bookkeeping without encoding or streaming anything.
// Settings (environment):
//   XPLAY_WME_DEVICES       the capture devices, "video:Name=Input1,Input2;audio:Name", none if unset
//   XPLAY_WME_FILE_SECONDS  how long a file source runs before its group ends (default 30)
// Events are raised in order on one thread of their own, as a COM server would call back.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace WMEncoderLib
{
    public enum WMENC_SOURCE_TYPE { WMENC_AUDIO = 1, WMENC_VIDEO = 2, WMENC_SCRIPT = 4, WMENC_FILETRANSFER = 8 }
    public enum WMENC_SOURCE_STATE { WMENC_SOURCE_START = 1, WMENC_SOURCE_STOP = 2 }
    public enum WMENC_ENCODER_STATE { WMENC_ENCODER_STARTING = 1, WMENC_ENCODER_RUNNING = 2, WMENC_ENCODER_PAUSED = 3, WMENC_ENCODER_STOPPING = 4, WMENC_ENCODER_STOPPED = 5 }
    public enum WMENC_DEVICECONTROL_STATE { WMENC_DEVICECONTROL_STOPPED = 1, WMENC_DEVICECONTROL_PLAYING = 2 }
    public enum WMENC_PROFILE_COMPATIBILITY { WMENC_PROFILECOMPATIBILITY_WME = 0 }
    public enum WMENC_PROFILE_VBR_MODE { WMENC_PVM_NONE = 0 }
    public enum WMENC_BROADCAST_PROTOCOL { WMENC_PROTOCOL_HTTP = 1 }
    public enum WMENC_VIDEO_OPTIMIZATION { WMENC_VIDEO_OPTIMIZE_NONE = 0, WMENC_VIDEO_OPTIMIZE_LIVE = 1 }

    public delegate void _IWMEncoderEvents_OnStateChangeEventHandler(WMENC_ENCODER_STATE enumState);
    public delegate void _IWMEncoderEvents_OnSourceStateChangeEventHandler(WMENC_SOURCE_STATE enumState, WMENC_SOURCE_TYPE enumType, short iIndex, string bstrSourceGroup);
    public delegate void _IWMEncoderEvents_OnDeviceControlStateChangeEventHandler(WMENC_DEVICECONTROL_STATE enumState, string bstrName, string bstrScheme);

    /// <summary>The capture devices of the setting XPLAY_WME_DEVICES.</summary>
    internal static class Devices
    {
        public static List<Tuple<WMENC_SOURCE_TYPE, string, string[]>> All()
        {
            var List = new List<Tuple<WMENC_SOURCE_TYPE, string, string[]>>();
            foreach (string Entry in (Environment.GetEnvironmentVariable("XPLAY_WME_DEVICES") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] TypeRest = Entry.Split(new[] { ':' }, 2);
                string[] NameInputs = TypeRest[1].Split(new[] { '=' }, 2);
                List.Add(Tuple.Create(TypeRest[0].Trim() == "audio" ? WMENC_SOURCE_TYPE.WMENC_AUDIO : WMENC_SOURCE_TYPE.WMENC_VIDEO, NameInputs[0].Trim(),
                    NameInputs.Length > 1 ? NameInputs[1].Split(',').Select(s => s.Trim()).ToArray() : new string[0]));
            }
            return List;
        }

        public static Tuple<WMENC_SOURCE_TYPE, string, string[]> Find(string Name, WMENC_SOURCE_TYPE Type)
        {
            return All().FirstOrDefault(d => d.Item2 == Name && d.Item1 == Type);
        }
    }

    public interface IWMEncAudienceObj
    {
        bool Selected { get; set; }
        void set_VideoFPS(int iRenderSiteIndex, int lFPS);
        int get_VideoFPS(int iRenderSiteIndex);
        void set_VideoWidth(int iRenderSiteIndex, int lWidth);
        int get_VideoWidth(int iRenderSiteIndex);
        void set_VideoHeight(int iRenderSiteIndex, int lHeight);
        int get_VideoHeight(int iRenderSiteIndex);
        void set_VideoBufferSize(int iRenderSiteIndex, int lBufferSize);
        void set_VideoBitrate(int iRenderSiteIndex, int lBitrate);
        int get_VideoBitrate(int iRenderSiteIndex);
        void set_StreamBitrate(WMENC_SOURCE_TYPE enumSrcType, int iRenderSiteIndex, int lBitrate);
        void set_VideoCodec(int iRenderSiteIndex, int lCodecIndex);
    }

    /// <summary>One audience: its values by name, as the profile file keeps them.</summary>
    internal class Audience : IWMEncAudienceObj
    {
        public readonly Dictionary<string, int> Values = new Dictionary<string, int>();
        public bool Selected { get; set; }
        public void set_VideoFPS(int i, int v) { Values["VideoFPS"] = v; }
        public int get_VideoFPS(int i) { return Get("VideoFPS"); }
        public void set_VideoWidth(int i, int v) { Values["VideoWidth"] = v; }
        public int get_VideoWidth(int i) { return Get("VideoWidth"); }
        public void set_VideoHeight(int i, int v) { Values["VideoHeight"] = v; }
        public int get_VideoHeight(int i) { return Get("VideoHeight"); }
        public void set_VideoBufferSize(int i, int v) { Values["VideoBufferSize"] = v; }
        public void set_VideoBitrate(int i, int v) { Values["VideoBitrate"] = v; }
        public int get_VideoBitrate(int i) { return Get("VideoBitrate"); }
        public void set_StreamBitrate(WMENC_SOURCE_TYPE t, int i, int v) { Values["StreamBitrate" + t] = v; }
        public void set_VideoCodec(int i, int v) { Values["VideoCodec"] = v; }
        private int Get(string Name) { int v; return Values.TryGetValue(Name, out v) ? v : 0; }
    }

    public interface WMEncProfile2
    {
        WMENC_PROFILE_COMPATIBILITY CompatibilityMode { get; set; }
        string ProfileName { get; set; }
        string ProfileDescription { get; set; }
        string Name { get; }
        string Description { get; }
        int ContentType { get; set; }
        int VideoCodecCount { get; }
        void set_VBRMode(WMENC_SOURCE_TYPE enumSrcType, int iRenderSiteIndex, WMENC_PROFILE_VBR_MODE enumVBRMode);
        IWMEncAudienceObj AddAudience(int lBitrate);
        IWMEncAudienceObj get_Audience(int iIndex);
        void EnumVideoCodec(int lCodecIndex, out object pvarCodecName);
        void SaveToFile(string bstrFileName);
        void LoadFromFile(string bstrFileName);
    }

    /// <summary>A profile, kept in a file as XML.</summary>
    public class WMEncProfile2Class : WMEncProfile2
    {
        private static readonly string[] Codecs = { "Windows Media Video 9", "Windows Media Video V8" };
        private readonly List<Audience> Audiences = new List<Audience>();

        public WMENC_PROFILE_COMPATIBILITY CompatibilityMode { get; set; }
        public string ProfileName { get; set; }
        public string ProfileDescription { get; set; }
        public string Name { get { return ProfileName; } }
        public string Description { get { return ProfileDescription; } }
        public int ContentType { get; set; }
        public int VideoCodecCount { get { return Codecs.Length; } }
        /// <summary>
        /// This stub ignores the VBR mode and neither keeps nor saves it, whereas the real profile
        /// stores it.
        /// </summary>
        public void set_VBRMode(WMENC_SOURCE_TYPE enumSrcType, int iRenderSiteIndex, WMENC_PROFILE_VBR_MODE enumVBRMode) { }

        public IWMEncAudienceObj AddAudience(int lBitrate)
        {
            Audience A = new Audience();
            A.Values["Bitrate"] = lBitrate;
            Audiences.Add(A);
            return A;
        }

        public IWMEncAudienceObj get_Audience(int iIndex) { return Audiences[iIndex]; }

        /// <summary>
        /// This stub always offers the same two codec names, whereas the real encoder enumerates
        /// the codecs installed on the machine.
        /// </summary>
        public void EnumVideoCodec(int lCodecIndex, out object pvarCodecName) { pvarCodecName = Codecs[lCodecIndex]; }

        /// <summary>
        /// This stub writes its own XML layout, not the profile format the real encoder saves and
        /// loads.
        /// </summary>
        public void SaveToFile(string bstrFileName)
        {
            using (Stream Out = File.Create(bstrFileName))
                new XElement("Profile", new XAttribute("Name", ProfileName ?? ""), new XAttribute("Description", ProfileDescription ?? ""),
                new XAttribute("ContentType", ContentType),
                Audiences.Select(a => new XElement("Audience", new XAttribute("Selected", a.Selected),
                    a.Values.Select(v => new XAttribute(v.Key, v.Value))))).Save(Out);
        }

        public void LoadFromFile(string bstrFileName)
        {
            XElement Profile;
            using (Stream In = File.OpenRead(bstrFileName)) Profile = XElement.Load(In);
            ProfileName = (string)Profile.Attribute("Name");
            ProfileDescription = (string)Profile.Attribute("Description");
            ContentType = (int)Profile.Attribute("ContentType");
            Audiences.Clear();
            foreach (XElement Element in Profile.Elements("Audience"))
            {
                Audience A = new Audience();
                A.Selected = (bool)Element.Attribute("Selected");
                foreach (XAttribute Value in Element.Attributes().Where(v => v.Name != "Selected"))
                    A.Values[Value.Name.LocalName] = int.Parse(Value.Value, CultureInfo.InvariantCulture);
                Audiences.Add(A);
            }
        }
    }

    public interface IWMEncInputCollection
    {
        int Count { get; }
        object Item(int iIndex);
    }

    internal class InputCollection : IWMEncInputCollection
    {
        private readonly string[] Inputs;
        public InputCollection(string[] Inputs) { this.Inputs = Inputs; }
        public int Count { get { return Inputs.Length; } }
        public object Item(int iIndex) { return Inputs[iIndex]; }
    }

    public interface IWMEncSource
    {
        void SetInput(string bstrInput, string bstrScheme, string bstrStreamName);
    }

    public interface IWMEncVideoSource2 : IWMEncSource
    {
        short Input { get; set; }
        short Channel { get; set; }
        WMENC_VIDEO_OPTIMIZATION Optimization { get; set; }
        IWMEncInputCollection EnumerateInputs();
    }

    /// <summary>
    /// A source: a file, or "DEVICE://" and the name of a capture device of its type.
    /// </summary>
    internal class Source : IWMEncVideoSource2
    {
        public readonly WMENC_SOURCE_TYPE Type;
        public string File;
        public Tuple<WMENC_SOURCE_TYPE, string, string[]> Device;
        public Source(WMENC_SOURCE_TYPE Type) { this.Type = Type; }
        public short Input { get; set; }
        private short LChannel;
        public WMENC_VIDEO_OPTIMIZATION Optimization { get; set; }

        public void SetInput(string bstrInput, string bstrScheme, string bstrStreamName)
        {
            if (bstrInput.StartsWith("DEVICE://"))
            {
                Device = Devices.Find(bstrInput.Substring("DEVICE://".Length), Type);
                if (Device == null) throw new ArgumentException("No such device: " + bstrInput);
            }
            else
            {
                if (!System.IO.File.Exists(bstrInput)) throw new FileNotFoundException(bstrInput);
                File = bstrInput;
            }
        }

        /// <summary>Only a device with a "Tuner" input has a channel.</summary>
        public short Channel
        {
            get { return LChannel; }
            set
            {
                if (Device != null && !Device.Item3.Contains("Tuner")) throw new InvalidOperationException("The device has no tuner: " + Device.Item2);
                LChannel = value;
            }
        }

        public IWMEncInputCollection EnumerateInputs()
        {
            return new InputCollection(Device != null ? Device.Item3 : new string[0]);
        }
    }

    public interface IWMEncSourceGroup
    {
        string Name { get; }
        object Profile { get; set; }
        IWMEncSource AddSource(WMENC_SOURCE_TYPE enumSrcType);
        IWMEncSource get_Source(WMENC_SOURCE_TYPE enumSrcType, short iIndex);
    }

    public interface IWMEncSourceGroup2 : IWMEncSourceGroup
    {
        void SetAutoRollover(int lRolloverTime, string bstrGroupName);
    }

    internal class SourceGroup : IWMEncSourceGroup2
    {
        public readonly List<Source> Sources = new List<Source>();
        public string RolloverTo;
        public SourceGroup(string Name) { this.Name = Name; }
        public string Name { get; private set; }
        public object Profile { get; set; }

        public IWMEncSource AddSource(WMENC_SOURCE_TYPE enumSrcType)
        {
            Source S = new Source(enumSrcType);
            Sources.Add(S);
            return S;
        }

        public IWMEncSource get_Source(WMENC_SOURCE_TYPE enumSrcType, short iIndex)
        {
            return Sources.Where(s => s.Type == enumSrcType).ElementAt(iIndex);
        }

        /// <summary>
        /// The stub keeps only the group name and ignores lRolloverTime, so a group rolls over only
        /// when its file time runs out; the real encoder uses the given time.
        /// </summary>
        public void SetAutoRollover(int lRolloverTime, string bstrGroupName) { RolloverTo = bstrGroupName; }
    }

    public interface IWMEncSourceGroupCollection
    {
        int Count { get; }
        IWMEncSourceGroup Active { get; set; }
        IWMEncSourceGroup Item(int iIndex);
        IWMEncSourceGroup Add(string bstrName);
        void Move(IWMEncSourceGroup pSourceGroup, IWMEncSourceGroup pSourceGroupBefore);
    }

    internal class SourceGroupCollection : IWMEncSourceGroupCollection
    {
        public readonly List<SourceGroup> Groups = new List<SourceGroup>();
        private readonly WMEncoderClass Owner;
        private SourceGroup LActive;
        public SourceGroupCollection(WMEncoderClass Owner) { this.Owner = Owner; }
        public int Count { get { return Groups.Count; } }
        public IWMEncSourceGroup Item(int iIndex) { return Groups[iIndex]; }

        public IWMEncSourceGroup Active
        {
            get { return LActive ?? Groups.FirstOrDefault(); }
            set { LActive = (SourceGroup)value; Owner.GroupStarted(); }
        }

        public IWMEncSourceGroup Add(string bstrName)
        {
            if (Groups.Any(g => g.Name == bstrName)) throw new ArgumentException("The group exists: " + bstrName);
            SourceGroup G = new SourceGroup(bstrName);
            Groups.Add(G);
            return G;
        }

        /// <summary>Moves a group to stand before another.</summary>
        public void Move(IWMEncSourceGroup pSourceGroup, IWMEncSourceGroup pSourceGroupBefore)
        {
            Groups.Remove((SourceGroup)pSourceGroup);
            Groups.Insert(Groups.IndexOf((SourceGroup)pSourceGroupBefore), (SourceGroup)pSourceGroup);
        }
    }

    public interface IWMEncBroadcast
    {
        void set_PortNumber(WMENC_BROADCAST_PROTOCOL enumProtocol, int lPort);
    }

    internal class Broadcast : IWMEncBroadcast
    {
        /// <summary>Nothing is streamed, so the port is not kept.</summary>
        public void set_PortNumber(WMENC_BROADCAST_PROTOCOL enumProtocol, int lPort) { }
    }

    public interface IWMEncDisplayInfo
    {
        string Author { get; set; }
    }

    internal class DisplayInfo : IWMEncDisplayInfo
    {
        public string Author { get; set; }
    }

    public interface IWMEncPluginInfo
    {
        string SchemeType { get; }
        WMENC_SOURCE_TYPE MediaType { get; }
        int Count { get; }
        string Item(int iIndex);
    }

    /// <summary>The device plug-in of one media type: the devices of that type.</summary>
    internal class PluginInfo : IWMEncPluginInfo
    {
        private readonly string[] Names;
        public PluginInfo(WMENC_SOURCE_TYPE Type, string[] Names) { MediaType = Type; this.Names = Names; }
        public string SchemeType { get { return "DEVICE"; } }
        public WMENC_SOURCE_TYPE MediaType { get; private set; }
        public int Count { get { return Names.Length; } }
        public string Item(int iIndex) { return Names[iIndex]; }
    }

    public interface IWMEncSourcePluginInfoManager
    {
        int Count { get; }
        IWMEncPluginInfo Item(int iIndex);
    }

    internal class PluginInfoManager : IWMEncSourcePluginInfoManager
    {
        private readonly List<PluginInfo> Plugins;

        public PluginInfoManager()
        {
            var All = Devices.All();
            Plugins = new[] { WMENC_SOURCE_TYPE.WMENC_AUDIO, WMENC_SOURCE_TYPE.WMENC_VIDEO }
                .Select(t => new PluginInfo(t, All.Where(d => d.Item1 == t).Select(d => d.Item2).ToArray())).ToList();
        }

        public int Count { get { return Plugins.Count; } }
        public IWMEncPluginInfo Item(int iIndex) { return Plugins[iIndex]; }
    }

    public interface IWMEncProfileCollection
    {
    }

    /// <summary>
    /// Empty in this stub; the real collection lists the profiles installed with the encoder.
    /// </summary>
    internal class ProfileCollection : IWMEncProfileCollection
    {
    }

    public interface IWMEncoder2
    {
        IWMEncSourceGroupCollection SourceGroupCollection { get; }
        IWMEncSourcePluginInfoManager SourcePluginInfoManager { get; }
        IWMEncProfileCollection ProfileCollection { get; }
        IWMEncBroadcast Broadcast { get; }
        IWMEncDisplayInfo DisplayInfo { get; }
        WMENC_ENCODER_STATE RunState { get; }
        void PrepareToEncode(bool bPrepare);
        void Start();
        void Stop();
        void Pause();
        void Reset();
    }

    public interface WMEncoder : IWMEncoder2
    {
        event _IWMEncoderEvents_OnStateChangeEventHandler OnStateChange;
        event _IWMEncoderEvents_OnSourceStateChangeEventHandler OnSourceStateChange;
        event _IWMEncoderEvents_OnDeviceControlStateChangeEventHandler OnDeviceControlStateChange;
    }

    /// <summary>
    /// Runs the active source group: a group with a file source ends after the file time and rolls
    /// over to the group it names, or stops the encoder; a group of devices runs until stopped.
    /// </summary>
    public class WMEncoderClass : WMEncoder
    {
        private static readonly BlockingCollection<Action> Callbacks = new BlockingCollection<Action>();

        static WMEncoderClass()
        {
            Thread Caller = new Thread(() => { foreach (Action Callback in Callbacks.GetConsumingEnumerable()) Callback(); });
            Caller.IsBackground = true;
            Caller.Start();
        }

        private readonly SourceGroupCollection Groups;
        private readonly object Sync = new object();
        private Timer GroupTimer;
        private DateTime GroupEnd;
        private TimeSpan Remaining;

        public WMEncoderClass()
        {
            Groups = new SourceGroupCollection(this);
            SourcePluginInfoManager = new PluginInfoManager();
            ProfileCollection = new ProfileCollection();
            Broadcast = new Broadcast();
            DisplayInfo = new DisplayInfo();
            RunState = WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPED;
        }

        public event _IWMEncoderEvents_OnStateChangeEventHandler OnStateChange;
        public event _IWMEncoderEvents_OnSourceStateChangeEventHandler OnSourceStateChange;
        /// <summary>
        /// This stub never raises this event.
        /// </summary>
        public event _IWMEncoderEvents_OnDeviceControlStateChangeEventHandler OnDeviceControlStateChange;

        public IWMEncSourceGroupCollection SourceGroupCollection { get { return Groups; } }
        public IWMEncSourcePluginInfoManager SourcePluginInfoManager { get; private set; }
        public IWMEncProfileCollection ProfileCollection { get; private set; }
        public IWMEncBroadcast Broadcast { get; private set; }
        public IWMEncDisplayInfo DisplayInfo { get; private set; }
        public WMENC_ENCODER_STATE RunState { get; private set; }

        /// <summary>Every group needs a profile, and every source an input.</summary>
        public void PrepareToEncode(bool bPrepare)
        {
            // bPrepare is ignored in this stub: the same checks run whether it is true or false,
            // and nothing is prepared for encoding.
            foreach (SourceGroup G in Groups.Groups)
                if (G.Profile == null || G.Sources.Count == 0 || G.Sources.Any(s => s.File == null && s.Device == null))
                    throw new InvalidOperationException("The source group " + G.Name + " is not ready.");
        }

        /// <summary>
        /// This stub goes straight to RUNNING without raising STARTING first, unlike the real
        /// encoder.
        /// </summary>
        public void Start()
        {
            PrepareToEncode(true);
            lock (Sync) SetState(WMENC_ENCODER_STATE.WMENC_ENCODER_RUNNING);
            GroupStarted();
        }

        public void Pause()
        {
            lock (Sync)
            {
                if (RunState == WMENC_ENCODER_STATE.WMENC_ENCODER_PAUSED)
                {
                    SetState(WMENC_ENCODER_STATE.WMENC_ENCODER_RUNNING);
                    if (GroupTimer != null) StartTimer(Remaining);
                }
                else if (RunState == WMENC_ENCODER_STATE.WMENC_ENCODER_RUNNING)
                {
                    Remaining = GroupEnd - DateTime.Now;
                    StopTimer();
                    SetState(WMENC_ENCODER_STATE.WMENC_ENCODER_PAUSED);
                }
                else throw new InvalidOperationException("The encoder is not running.");
            }
        }

        /// <summary>
        /// This stub goes straight to STOPPED without raising STOPPING first, unlike the real
        /// encoder.
        /// </summary>
        public void Stop()
        {
            lock (Sync)
            {
                StopTimer();
                GroupTimer = null;
                if (RunState != WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPED) SetState(WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPED);
            }
        }

        public void Reset()
        {
            Stop();
            Groups.Groups.Clear();
        }

        /// <summary>The active group starts its sources; one of files ends after the file time.</summary>
        internal void GroupStarted()
        {
            lock (Sync)
            {
                StopTimer();
                GroupTimer = null;
                SourceGroup G = (SourceGroup)Groups.Active;
                if (RunState != WMENC_ENCODER_STATE.WMENC_ENCODER_RUNNING || G == null) return;
                Source First = G.Sources[0];
                Raise(() => OnSourceStateChange?.Invoke(WMENC_SOURCE_STATE.WMENC_SOURCE_START, First.Type, 0, G.Name));
                if (G.Sources.Any(s => s.File != null))
                {
                    string Seconds = Environment.GetEnvironmentVariable("XPLAY_WME_FILE_SECONDS");
                    GroupTimer = new Timer(GroupEnded);
                    StartTimer(TimeSpan.FromSeconds(double.Parse(string.IsNullOrEmpty(Seconds) ? "30" : Seconds, CultureInfo.InvariantCulture)));
                }
            }
        }

        private void GroupEnded(object State)
        {
            SourceGroup Next;
            lock (Sync)
            {
                if (State != GroupTimer || RunState != WMENC_ENCODER_STATE.WMENC_ENCODER_RUNNING) return;
                SourceGroup G = (SourceGroup)Groups.Active;
                Raise(() => OnSourceStateChange?.Invoke(WMENC_SOURCE_STATE.WMENC_SOURCE_STOP, G.Sources[0].Type, 0, G.Name));
                Next = Groups.Groups.FirstOrDefault(g => g.Name == G.RolloverTo);
            }
            if (Next != null) Groups.Active = Next;
            else Stop();
        }

        private void StartTimer(TimeSpan Time)
        {
            GroupEnd = DateTime.Now + Time;
            GroupTimer.Change(Math.Max(0, (long)Time.TotalMilliseconds), Timeout.Infinite);
        }

        private void StopTimer()
        {
            if (GroupTimer != null) GroupTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private void SetState(WMENC_ENCODER_STATE State)
        {
            RunState = State;
            Raise(() => OnStateChange?.Invoke(State));
        }

        private static void Raise(Action Callback)
        {
            Callbacks.Add(() =>
            {
                try { Callback(); }
                catch (Exception) { }
            });
        }
    }
}
