/*
 * Drives a Windows Media Encoder broadcast session from a list of play items, and manages the
 * encoder profiles and capture-device lists that session needs. StartEncoder builds the encoder on
 * a worker thread and calls CreateEncoder. CreateEncoder picks one profile, has SetSource add a
 * source group per item, chains the groups to roll over in order, prepares the encoder, sets the
 * HTTP broadcast port and tunes the first item's TV input. Once running, the encoder is steered
 * through the Encoder field by the source-stepping, channel, pause and stop methods, and its state
 * callbacks raise OnSessionStop and OnNewSourceStart. Profiles are stored as .prx files named by
 * the profile GUID in "B" format (with braces) under ReadProfilePath, with matching database rows,
 * and device lists are probed with temporary encoders and cached per instance.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using System.IO;
using Com.Beltetro.RD.Core.CommonUtils;
using WMEncoderLib;
namespace Com.Beltetro.RD.XPlayStudio
{
	public class EncoderCore
	{
		public const string REG_KEY ="SOFTWARE\\BELTETRO\\XPlayStudio";
		public enum SourceDeviceType
		{
			Device = 0,
			File = 1,
			Device_File = 2
		}
		public enum ContentType
		{
			Video =0,
			Audio =1,
			Video_Audio =2
		}
		/// <summary>
		/// One entry of a session. SetSource reads Content, SourceAudio, SourceVideo and PlayItemID
		/// from it. CreateEncoder applies the TV fields only from the first item in the list.
		/// </summary>
		public struct PlayItemInfo
		{
			public System.Guid PlayItemID;
			public string SourceVideo;
			public string SourceAudio;
			public ContentType Content;
			public short PixelAspectRatioX;
			public short PixelAspectRatioY;
			public SourceDeviceType DeviceType;
			public int OrderID;
			public bool HasTVInfo;
			public short TVChanel;
			public int TVCountry;
			public short TVInputSource;
			public int TVFormat;
			public short TVType;

		}
		/// <summary>
		/// Profile settings in the units used by AddProfile. Quality is multiplied by 1000 to give
		/// bits per second, and FrameRate is multiplied by 1000 before it is stored. Odd Width and
		/// Hight values are raised to the next even number.
		/// </summary>
		public struct ProfileInfo
		{
			public System.Guid ProfileID;
			public string Name;
			public string Description;
			public int Hight;
			public int Width;
			public int FrameRate;
			public int Quality;
			public bool IsAudioOnly;
		}
		/// <summary>
		/// The session handed to the constructor. PlayItems must hold PlayItemInfo values, and
		/// CurrentChannel is kept up to date by the channel methods.
		/// </summary>
		public struct SessionInfo
		{
			public Guid ProfileID;
			public int PortNumber;
			public Guid UserID;
			public ArrayList PlayItems;
			public short CurrentChannel;
		}

		/// <summary>
		/// A device entry. ItemID is the device's index within its own plugin, or -2 for the added
		/// "File" entry, so IDs from different plugins can repeat.
		/// </summary>
		public struct SimpleGrid
		{
			public int ItemID;
			public string ItemName;
		}

		/// <summary>
		/// Raised from the encoder state callback whenever the encoder reports the stopped state,
		/// with null event args.
		/// </summary>
		public delegate void ServerSessionStop(object sender, System.EventArgs e);
		public event ServerSessionStop OnSessionStop;

		/// <summary>
		/// OnNewSourceStart uses the ServerSessionStop signature, so handlers receive the
		/// EncoderStatus typed as EventArgs and must cast it back.
		/// </summary>
		public delegate void ServerNewSourceStart(object sender, EncoderStatus e);
		public event ServerSessionStop OnNewSourceStart;

		/// <summary>
		/// Set on the worker thread in StartEncoder and cleared by StopEncoder or by the
		/// stopped-state callback. Every control method goes through it and catches the failure
		/// when it is null, returning false or an empty string.
		/// </summary>
		private WMEncoderLib.IWMEncoder2 Encoder;
		private System.Threading.Thread myThread;
		/// <summary>
		/// Copy of the session struct. Channel changes update CurrentChannel on this copy, not on
		/// the caller's value.
		/// </summary>
		SessionInfo lSessionInfo;
		/// <summary>
		/// Per-instance caches for the device-list methods. A cache is filled on the first
		/// successful build and reused on later calls. An empty cache makes the next call probe the
		/// devices again.
		/// </summary>
		ArrayList TVSources = new ArrayList();
		ArrayList VideoSources = new ArrayList();
		ArrayList AudioSources = new ArrayList();
		
		/// <summary>
		/// Only stores the session; no encoder exists until StartEncoder runs.
		/// </summary>
		public EncoderCore(SessionInfo Session)
		{
			lSessionInfo = Session;

		}
		/// <summary>
		/// Folder holding the .prx profile files, always ending in a backslash by default.
		/// </summary>
		private string ReadProfilePath
		{
			get
			{
				CommonUtilsClass cu = new CommonUtilsClass();
				cu.REG_KEY = "XPlayStudio";
				string strResult = "";
				try
				{
					string Pathtmp = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;
					Pathtmp = new Uri(Pathtmp).LocalPath;
					// The default is the directory of the executing assembly plus a backslash. It
					// is assigned before the registry read, so a failing ReadReg still yields this
					// folder; only a failure before this point returns "".
					string defVal = Path.GetDirectoryName(Pathtmp) + @"\";
					strResult = defVal;
					strResult = cu.ReadReg("ProfilePath",(object)defVal).ToString();
				}
				catch
				{
				} 
				return strResult;
			}
		}

		/// <summary>
		/// Creates the encoder on myThread, joins its events, sets up the session and starts it.
		/// Returns false when the session could not be set up or started.
		/// </summary>
		public bool StartEncoder()
		{
			bool Started = false;
			// Join blocks until the worker finishes, so StartEncoder runs synchronously, and
			// Started is read only after the worker has set it.
			myThread = new System.Threading.Thread(delegate()
			{
				try
				{
					WMEncoderClass NewEncoder = new WMEncoderClass();
					NewEncoder.OnStateChange += new _IWMEncoderEvents_OnStateChangeEventHandler(XPlayStudioEncoderCore_OnStateChange);
					NewEncoder.OnSourceStateChange += new _IWMEncoderEvents_OnSourceStateChangeEventHandler(XPlayStudioEncoderCore_OnSourceStateChange);
					NewEncoder.OnDeviceControlStateChange += new _IWMEncoderEvents_OnDeviceControlStateChangeEventHandler(EncoderCore_OnDeviceControlStateChange);
					// The field is set before CreateEncoder runs, because SetSource and the
					// rollover setup go through it. It stays set even when setup fails.
					Encoder = NewEncoder;
					if (CreateEncoder())
					{
						Encoder.Start();
						Started = true;
					}
				}
				catch
				{
				}
			});
			myThread.Start();
			myThread.Join();
			return Started;
		}

		private bool CreateEncoder() 
		{
			try
			{
				WMEncProfile2 objEncProfile = new WMEncProfile2Class();
				// Default path, kept only when no play item selects another profile.
				string ProfilePath = ReadProfilePath + "audioprofile.prx";
				// Chooses the profile all groups share. An item with both sources discards the
				// in-memory profile and selects the ProfileID file. The first item without audio
				// fills the in-memory profile, but only while no file has been chosen.
				foreach(PlayItemInfo TempPII in lSessionInfo.PlayItems)
				{
					string SourceVideoCheck =  string.Empty;
					string SourceAudioCheck =  string.Empty;
					if(TempPII.SourceAudio != null && TempPII.SourceAudio != string.Empty)
					{
						SourceAudioCheck = TempPII.SourceAudio;
					}
					if(TempPII.SourceVideo != null && TempPII.SourceVideo != string.Empty)
					{
						SourceVideoCheck = TempPII.SourceAudio;
					}
					if(SourceAudioCheck != string.Empty && SourceVideoCheck != string.Empty)
					{
						objEncProfile = null;
						ProfilePath = ReadProfilePath + lSessionInfo.ProfileID.ToString("B") + ".prx";
					}
					else
					{
						if(SourceAudioCheck == string.Empty && objEncProfile != null && ProfilePath != string.Empty)
						{
							ProfilePath = string.Empty;
							ProfileInfo TempProfileInfo = GetProfile(lSessionInfo.ProfileID);
							WMEncoderLib.IWMEncAudienceObj objDestAudience;
							object objTemp;

							objEncProfile.CompatibilityMode = WMEncoderLib.WMENC_PROFILE_COMPATIBILITY.WMENC_PROFILECOMPATIBILITY_WME;

							objEncProfile.ProfileName = TempProfileInfo.Name;
							objEncProfile.ProfileDescription = TempProfileInfo.Description;
							objEncProfile.set_VBRMode(WMEncoderLib.WMENC_SOURCE_TYPE.WMENC_VIDEO,0,WMEncoderLib.WMENC_PROFILE_VBR_MODE.WMENC_PVM_NONE);
							objEncProfile.ContentType = 16;
							
							// The audience bitrate comes from Quality, so Quality 300 gives
							// 300000.
							objDestAudience = objEncProfile.AddAudience(TempProfileInfo.Quality * 1000);
							objDestAudience.set_VideoFPS(0,(TempProfileInfo.FrameRate * 1000));
							// Rounds odd sizes up to even: for Width 321, 160.5 minus 160 is
							// nonzero, so 322 is used. Height is treated the same way.
							if(((float)TempProfileInfo.Width/2f) - Math.Floor((float)TempProfileInfo.Width/2f) != 0)
							{
								TempProfileInfo.Width = TempProfileInfo.Width + 1;
							}
							objDestAudience.set_VideoWidth(0,TempProfileInfo.Width);
							if(((float)TempProfileInfo.Hight/2f) - Math.Floor((float)TempProfileInfo.Hight/2f) != 0)
							{
								TempProfileInfo.Hight = TempProfileInfo.Hight + 1;
							}
							objDestAudience.set_VideoHeight(0,TempProfileInfo.Hight);
							objDestAudience.set_VideoBufferSize(0,1000);
							objDestAudience.set_VideoBitrate(0,TempProfileInfo.Quality * 1000);
							objDestAudience.set_StreamBitrate(WMEncoderLib.WMENC_SOURCE_TYPE.WMENC_VIDEO, 0, TempProfileInfo.Quality * 1000);
							objTemp = new object();
							// Picks the first codec whose name matches exactly. If none matches,
							// the audience keeps its default codec.
							for(int i = 0; i < objEncProfile.VideoCodecCount; i++)
							{
								objEncProfile.EnumVideoCodec(i, out objTemp);
								if (objTemp.ToString() == "Windows Media Video 9")
								{
									objDestAudience.set_VideoCodec(0, i);
									break;
								}
							}
							objDestAudience.Selected = true;
						}
					}
				}
				// If ProfilePath is still the default, no item replaced or cleared it, and every
				// group loads audioprofile.prx. For example, a list where every item has audio but
				// no video ends here.
				if(ProfilePath.IndexOf("audioprofile.prx") != -1)
				{
					objEncProfile = null;
				}

				foreach(PlayItemInfo TempPII in lSessionInfo.PlayItems)
				{
					// With no in-memory profile, each group gets its own profile object loaded
					// from ProfilePath; otherwise all groups share the one built above.
					if(objEncProfile == null)
					{
						WMEncProfile2 objEncSrcProfile = new WMEncProfile2Class();
						objEncSrcProfile.LoadFromFile(ProfilePath);
						SetSource(TempPII,objEncSrcProfile);
					}
					else
					{
						SetSource(TempPII,objEncProfile);
					}
				
				}
				// An empty play list returns false, so StartEncoder never calls Start.
				if(lSessionInfo.PlayItems.Count > 0)
				{
					WMEncoderLib.IWMEncSourceGroupCollection objSrcGrpColl;
					objSrcGrpColl =  Encoder.SourceGroupCollection;
					// Links each group to the next by name, stopping one short of the end. With
					// three groups, SG_0 rolls to SG_1 and SG_1 to SG_2, and the last group has no
					// rollover.
					for(int i = 0; i < objSrcGrpColl.Count -1; i++)
					{
						WMEncoderLib.IWMEncSourceGroup2 objSrcGrp;
						objSrcGrp = (IWMEncSourceGroup2)objSrcGrpColl.Item(i);
						objSrcGrp.SetAutoRollover(-1,objSrcGrpColl.Item(i+1).Name);
					}
					Encoder.PrepareToEncode(true);
					WMEncoderLib.IWMEncBroadcast objBroadcast = Encoder.Broadcast;
					objBroadcast.set_PortNumber(WMEncoderLib.WMENC_BROADCAST_PROTOCOL.WMENC_PROTOCOL_HTTP, lSessionInfo.PortNumber);
					// Only the first item's TV settings are applied, on video source 0 of group 0,
					// after PrepareToEncode. CurrentChannel is recorded so that ChangeChanel(bool)
					// steps from it.
					if (((PlayItemInfo)lSessionInfo.PlayItems[0]).HasTVInfo)
					{
						WMEncoderLib.IWMEncSourceGroup objSrcGrp;
						objSrcGrp = objSrcGrpColl.Item(0);
						WMEncoderLib.IWMEncVideoSource2 objTVSource  = 
							(WMEncoderLib.IWMEncVideoSource2)objSrcGrp.get_Source(WMEncoderLib.WMENC_SOURCE_TYPE.WMENC_VIDEO, 0);
						objTVSource.Input = ((PlayItemInfo)lSessionInfo.PlayItems[0]).TVInputSource;
						objTVSource.Channel = ((PlayItemInfo)lSessionInfo.PlayItems[0]).TVChanel;
						lSessionInfo.CurrentChannel = ((PlayItemInfo)lSessionInfo.PlayItems[0]).TVChanel;
					}
					return true;
				}
				else
				{
					return false;
				}
			}
			catch
			{
				return false;
			}
		}
		
		private void SetSource(PlayItemInfo TempPII,WMEncProfile2 SessionProfiller)
		{
			try
			{
				WMEncoderLib.IWMEncSource objAudioSrc = null;
				WMEncoderLib.IWMEncVideoSource2 objVideoSrc = null;
				string SourceInput = "";
				WMEncoderLib.IWMEncSourceGroup objSrcGrp = null;
				WMEncoderLib.IWMEncSourceGroupCollection objSrcGrpColl = null;
				objSrcGrpColl =  Encoder.SourceGroupCollection;
				// The group name is "SG_" plus the play item GUID without hyphens, so each item
				// gets a distinct group name.
				objSrcGrp = objSrcGrpColl.Add("SG_"+TempPII.PlayItemID.ToString().Replace("-",""));
				switch (TempPII.Content)
				{
					case ContentType.Video_Audio:
						objAudioSrc = objSrcGrp.AddSource(WMEncoderLib.WMENC_SOURCE_TYPE.WMENC_AUDIO);
						objVideoSrc = 
							(WMEncoderLib.IWMEncVideoSource2)objSrcGrp.AddSource(WMEncoderLib.WMENC_SOURCE_TYPE.WMENC_VIDEO);
						if(TempPII.SourceAudio.IndexOf(":\\") > 0 || Path.IsPathRooted(TempPII.SourceAudio))
						{
							SourceInput = TempPII.SourceAudio;
						}
						else
						{
							SourceInput = "DEVICE://"+TempPII.SourceAudio;
						}
						objAudioSrc.SetInput(SourceInput, "", "");
						if(TempPII.SourceVideo.IndexOf(":\\") > 0 || Path.IsPathRooted(TempPII.SourceVideo))
						{
							SourceInput = TempPII.SourceVideo;
						}
						else
						{
							SourceInput = "DEVICE://"+TempPII.SourceVideo;
						}
						objVideoSrc.SetInput(SourceInput, "", "");
						objVideoSrc.Optimization = WMEncoderLib.WMENC_VIDEO_OPTIMIZATION.WMENC_VIDEO_OPTIMIZE_LIVE;
						break;
					case ContentType.Audio:
						objAudioSrc = objSrcGrp.AddSource(WMEncoderLib.WMENC_SOURCE_TYPE.WMENC_AUDIO);
						if(TempPII.SourceAudio.IndexOf(":\\") > 0 || Path.IsPathRooted(TempPII.SourceAudio))
						{
							SourceInput = TempPII.SourceAudio;
						}
						else
						{
							SourceInput = "DEVICE://"+TempPII.SourceAudio;
						}
						objAudioSrc.SetInput(SourceInput, "", "");
						break;
					case ContentType.Video:
						objVideoSrc = (WMEncoderLib.IWMEncVideoSource2)objSrcGrp.AddSource(WMEncoderLib.WMENC_SOURCE_TYPE.WMENC_VIDEO);
						if(TempPII.SourceVideo.IndexOf(":\\") > 0 || Path.IsPathRooted(TempPII.SourceVideo))
						{
							SourceInput = TempPII.SourceVideo;
						}
						else
						{
							SourceInput = "DEVICE://"+TempPII.SourceVideo;
						}
						objVideoSrc.SetInput(SourceInput, "", "");
						objVideoSrc.Optimization = WMEncoderLib.WMENC_VIDEO_OPTIMIZATION.WMENC_VIDEO_OPTIMIZE_LIVE;
						break;
				}
				// The profile is assigned only after the sources are set. A failure earlier in
				// this method, such as a null source string, is swallowed and leaves the group
				// without this profile.
				objSrcGrp.Profile = SessionProfiller;
			}
			catch 
			{
			}
		}
		
		/// <summary>
		/// Handles encoder state changes; only the stopped state causes any action.
		/// </summary>
		private void XPlayStudioEncoderCore_OnStateChange(WMENC_ENCODER_STATE enumState)
		{
			try
			{ 
				switch(enumState)
				{

					case WMEncoderLib.WMENC_ENCODER_STATE.WMENC_ENCODER_RUNNING: 
						break; 
					case WMEncoderLib.WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPED:
						if(Encoder != null)
						{
							// Resets and releases the encoder only if it really reports stopped.
							// OnSessionStop is raised in either case.
							if(Encoder.RunState == WMEncoderLib.WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPED)
							{
								Encoder.Reset();
								Encoder = null;
								myThread.Abort();
							}
						}
						OnSessionStop(this,null);
						break; 
					
				}
			} 
			catch 
			{ 
			} 
		} 
		private void XPlayStudioEncoderCore_OnSourceStateChange(WMENC_SOURCE_STATE enumState,WMENC_SOURCE_TYPE enumType, short iIndex, String bstrSourceGroup)
		{
			// Only source-start events are forwarded, with a null sender. The source group name is
			// not passed on.
			if(enumState == WMEncoderLib.WMENC_SOURCE_STATE.WMENC_SOURCE_START) 
			{
				OnNewSourceStart(null,new EncoderStatus(enumState,enumType,iIndex));
			}
		} 

		/// <summary>
		/// Stops and resets the encoder and clears the field. With no encoder it does nothing and
		/// returns true; on an exception the field is still cleared and false is returned.
		/// </summary>
		public bool StopEncoder()
		{
			try
			{
				if(Encoder != null)
				{
					Encoder.Stop();
					Encoder.Reset();
					Encoder = null;
					myThread.Abort();
				}
				return true;
			}
			catch
			{
				Encoder = null;
				return false;
			}
		}
		public bool NextSourceEncoder()
		{
			try
			{
				if(lSessionInfo.PlayItems.Count > 1)
				{
					// Moves each later group in front of the one before it, so A,B,C becomes B,C,A
					// and the new first group is made active. This has no effect with one play
					// item.
					for(int i = 0; i < Encoder.SourceGroupCollection.Count - 1;i++)
					{
						Encoder.SourceGroupCollection.Move(Encoder.SourceGroupCollection.Item(i + 1),Encoder.SourceGroupCollection.Item(i));
					}
					Encoder.SourceGroupCollection.Active = Encoder.SourceGroupCollection.Item(0);
				}
				return true;
			}
			catch
			{
				return false;
			}
		}
		public bool PrevSourceEncoder()
		{
			try
			{
				if(lSessionInfo.PlayItems.Count > 1)
				{
					// Moves each group before its predecessor from the end, so A,B,C becomes
					// C,A,B and the new first group is made active.
					for(int i = Encoder.SourceGroupCollection.Count -1 ; i >0 ;i--)
					{
						Encoder.SourceGroupCollection.Move(Encoder.SourceGroupCollection.Item(i),Encoder.SourceGroupCollection.Item(i - 1));
					}
					Encoder.SourceGroupCollection.Active = Encoder.SourceGroupCollection.Item(0);
				}
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Steps the active group's video channel by one. The source is first set to the stored
		/// CurrentChannel, so the step is from that value: 5 becomes 6 and the stored value becomes
		/// 6 too.
		/// </summary>
		public bool ChangeChanel(bool IsNext)
		{
			try
			{
				IWMEncSourceGroupCollection objSrcGrpColl;
				IWMEncVideoSource2 objVidSrc;
				objSrcGrpColl =  Encoder.SourceGroupCollection;
				objVidSrc = (IWMEncVideoSource2)objSrcGrpColl.Active.get_Source(WMEncoderLib.WMENC_SOURCE_TYPE.WMENC_VIDEO,0);
				if(IsNext)
				{
					objVidSrc.Channel = lSessionInfo.CurrentChannel;
					objVidSrc.Channel++;
					lSessionInfo.CurrentChannel++;
				}
				else
				{
					objVidSrc.Channel = lSessionInfo.CurrentChannel;
					objVidSrc.Channel--;
					lSessionInfo.CurrentChannel--;
				}
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Returns the active group's current video channel as text, or an empty string when there
		/// is no encoder or no video source.
		/// </summary>
		public string GetTVChanel()
		{
			IWMEncSourceGroupCollection objSrcGrpColl;
			try
			{
				objSrcGrpColl =  Encoder.SourceGroupCollection;
				IWMEncVideoSource2 objVidSrc;
				objVidSrc = (IWMEncVideoSource2)objSrcGrpColl.Active.get_Source(WMEncoderLib.WMENC_SOURCE_TYPE.WMENC_VIDEO,0);
				return objVidSrc.Channel.ToString();
			}
			catch
			{
				return string.Empty;
			}
		}
		/// <summary>
		/// Puts the title into the Author field of the encoder's display info. Failures are
		/// ignored.
		/// </summary>
		private void ChangeSessionTitle(string Title)
		{
			try
			{
				IWMEncDisplayInfo objDisplaySets = Encoder.DisplayInfo;
				objDisplaySets.Author = Title;
			}
			catch
			{}
		}
		/// <summary>
		/// The number is cast to short, so values outside its range wrap; 70000 becomes 4464.
		/// </summary>
		public bool ChangeChanel(int ChanelNumber)
		{
			try
			{
				IWMEncSourceGroupCollection objSrcGrpColl;
				IWMEncVideoSource2 objVidSrc;
				objSrcGrpColl =  Encoder.SourceGroupCollection;
				objVidSrc = (IWMEncVideoSource2)objSrcGrpColl.Active.get_Source(WMEncoderLib.WMENC_SOURCE_TYPE.WMENC_VIDEO,0);
				objVidSrc.Channel = (short)ChanelNumber;
				lSessionInfo.CurrentChannel = (short)ChanelNumber;
				return true;
			}
			catch
			{
				return false;
			}
		}

		public bool PauseEncoder(System.Guid SessionID)
		{
			try
			{
				Encoder.Pause();
				return true;
			}
			catch
			{
				return false;
			}
		}
	

		public Guid AddProfile(ProfileInfo NewProfileInfo)
		{
			return AddProfile(NewProfileInfo,true);
		}
		/// <summary>
		/// Builds a one-audience profile and saves it as "{guid}.prx" under ReadProfilePath. When
		/// SaveDB is true it also inserts a database row. Returns the profile's ID, or Guid.Empty
		/// if any step throws.
		/// </summary>
		public Guid AddProfile(ProfileInfo NewProfileInfo,bool SaveDB)
		{
			try
			{
				WMEncProfile2 objEncProfile = new WMEncProfile2Class();
				objEncProfile.CompatibilityMode = WMEncoderLib.WMENC_PROFILE_COMPATIBILITY.WMENC_PROFILECOMPATIBILITY_WME;

				objEncProfile.ProfileName = NewProfileInfo.Name;
				objEncProfile.ProfileDescription = NewProfileInfo.Description;
			    objEncProfile.set_VBRMode(WMEncoderLib.WMENC_SOURCE_TYPE.WMENC_VIDEO,0,WMEncoderLib.WMENC_PROFILE_VBR_MODE.WMENC_PVM_NONE);
				if(NewProfileInfo.IsAudioOnly)
				{
					objEncProfile.ContentType = 1;
				}
				else
				{
					objEncProfile.ContentType = 17;
				}
							

				IWMEncAudienceObj objDestAudience = objEncProfile.AddAudience(NewProfileInfo.Quality * 1000);
				if(!NewProfileInfo.IsAudioOnly)
				{
					objDestAudience.set_VideoFPS(0,(NewProfileInfo.FrameRate * 1000));
					if(((float)NewProfileInfo.Width/2f) - Math.Floor((float)NewProfileInfo.Width/2f) != 0)
					{
						NewProfileInfo.Width = NewProfileInfo.Width + 1;
					}
					objDestAudience.set_VideoWidth(0,NewProfileInfo.Width);
					if(((float)NewProfileInfo.Hight/2f) - Math.Floor((float)NewProfileInfo.Hight/2f) != 0)
					{
						NewProfileInfo.Hight = NewProfileInfo.Hight + 1;
					}
					objDestAudience.set_VideoHeight(0,NewProfileInfo.Hight);
					objDestAudience.set_VideoBufferSize(0,1000);
					objDestAudience.set_VideoBitrate(0,NewProfileInfo.Quality * 1000);
					objDestAudience.set_StreamBitrate(WMEncoderLib.WMENC_SOURCE_TYPE.WMENC_VIDEO, 0, NewProfileInfo.Quality * 1000);
					object objTemp = new object();
						// The codec searched for is Windows Media Video 9, unless the registry
						// value IsPPC2002 reads true, in which case it is the V8 codec name. A
						// failed registry read keeps the default.
						string strSkin = "Windows Media Video 9";
						try
						{
							CommonUtilsClass cu = new CommonUtilsClass();
							cu.REG_KEY = "XPlayStudio";
							if(Convert.ToBoolean(cu.ReadReg("IsPPC2002",(object)false.ToString())))
							{
								strSkin = "Windows Media Video V8";
							}
						}
						catch{}

					for(int i = 0; i < objEncProfile.VideoCodecCount; i++)
					{
						objEncProfile.EnumVideoCodec(i, out objTemp);
						if (objTemp.ToString() == strSkin)
						{
							objDestAudience.set_VideoCodec(0, i);
							break;
						}
					}
				}
				objDestAudience.Selected = true;
				objEncProfile.SaveToFile(ReadProfilePath+ NewProfileInfo.ProfileID.ToString("B") + ".prx");
				if(SaveDB)
				{
					DatabaseRoutines objDBRoutine = new DatabaseRoutines();
					DsXPlayStudio.ProfileInfoRow NewInfo = objDBRoutine.XPlayStudioDS.ProfileInfo.NewProfileInfoRow();
					NewInfo.ProfileID = NewProfileInfo.ProfileID.ToString("B");
					NewInfo.Name = NewProfileInfo.Name;
					NewInfo.Description = NewProfileInfo.Description;
					objDBRoutine.SaveRecord(NewInfo);
				}
				return NewProfileInfo.ProfileID;
			}
			catch
			{
				return System.Guid.Empty;
			}

		}
		/// <summary>
		/// Returns the profile loaded from its .prx file, or null when the file cannot be loaded.
		/// </summary>
		public WMEncProfile2 GetProfileRaw(System.Guid ProfileID)
		{
			try
			{
				WMEncProfile2 objEncProfile = new WMEncProfile2Class();
				objEncProfile.LoadFromFile(ReadProfilePath+ ProfileID.ToString("B")+ ".prx");
				return objEncProfile;
				
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Reads a profile back into ProfileInfo. A video FPS of zero, or a failed read, marks the
		/// profile audio-only and leaves the size, rate and quality fields at zero. A missing file
		/// gives an all-default ProfileInfo.
		/// </summary>
		public ProfileInfo GetProfile(System.Guid ProfileID)
		{
			try
			{
				ProfileInfo TempInfo = new ProfileInfo();
				WMEncProfile2 objDestProfile = GetProfileRaw(ProfileID);
				IWMEncAudienceObj objDestAudience = objDestProfile.get_Audience(0);
				TempInfo.ProfileID= ProfileID;
				TempInfo.Name = objDestProfile.Name;
				TempInfo.Description =objDestProfile.Description;
				try
				{
					TempInfo.IsAudioOnly = objDestAudience.get_VideoFPS(0) == 0; 
				}
				catch
				{
					TempInfo.IsAudioOnly = true;
				}
				if(!TempInfo.IsAudioOnly)
				{
					// Undoes the scaling done in AddProfile: 30000 becomes 30, and a bitrate of
					// 300000 becomes Quality 300.
					TempInfo.FrameRate = objDestAudience.get_VideoFPS(0)/1000;
					TempInfo.Hight = objDestAudience.get_VideoHeight(0);
					TempInfo.Width = objDestAudience.get_VideoWidth(0);
					TempInfo.Quality = objDestAudience.get_VideoBitrate(0)/1000;
				}
				return TempInfo;
			}
			catch
			{
				return new ProfileInfo();
			}
		}
		public bool DeleteProfile(System.Guid ProfileID)
		{
			return DeleteProfile(ProfileID,true);
		}
		/// <summary>
		/// Does nothing and still returns true when no .prx file exists, so the database row is
		/// deleted only if the file is present. The row is deleted before the file.
		/// </summary>
		public bool DeleteProfile(System.Guid ProfileID,bool DeleteDB)
		{
			try
			{
				DatabaseRoutines objDBRoutine = new DatabaseRoutines();
				if(File.Exists(ReadProfilePath+ ProfileID.ToString("B")+ ".prx"))
				{
					if(DeleteDB)
					{
						objDBRoutine.DeleteProfileInfo(ProfileID);
					}
					File.Delete(ReadProfilePath+ ProfileID.ToString("B")+ ".prx");
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Rewrites the file through delete and add without touching the database, then updates the
		/// row. When the add fails, the old file is written back, the row is left and false is
		/// returned.
		/// </summary>
		public bool UpdateProfile(ProfileInfo UpdateProfileInfo)
		{
			try
			{
				DatabaseRoutines objDBRoutine = new DatabaseRoutines();
				WMEncProfile2 OldProfile = GetProfileRaw(UpdateProfileInfo.ProfileID);
				DeleteProfile(UpdateProfileInfo.ProfileID,false);
				if(AddProfile(UpdateProfileInfo,false) == Guid.Empty)
				{
					if(OldProfile != null) OldProfile.SaveToFile(ReadProfilePath+ UpdateProfileInfo.ProfileID.ToString("B")+ ".prx");
					return false;
				}
				// Builds a detached row that carries only the ID, name and description for
				// UpdateProfileInfo.
				DsXPlayStudio.ProfileInfoRow UpdateInfo = objDBRoutine.XPlayStudioDS.ProfileInfo.NewProfileInfoRow();
				UpdateInfo.ProfileID = UpdateProfileInfo.ProfileID.ToString("B");
				UpdateInfo.Name = UpdateProfileInfo.Name;
				UpdateInfo.Description = UpdateProfileInfo.Description;
				objDBRoutine.UpdateProfileInfo(UpdateInfo);
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Returns a fresh list of copied entries, so callers cannot change the cache through it.
		/// Once a cache is filled it is returned as it is, even if AddDisabled differs from the
		/// call that built it.
		/// </summary>
		public ArrayList GetVideoDevices(bool AddDisabled,bool CheckIsTV)
		{
			ArrayList DevicesSrc;
			if(CheckIsTV)
			{
				DevicesSrc = TVSources;

			}
			else
			{
				DevicesSrc = VideoSources;
			}
			ArrayList AudioSources = new ArrayList();
			try
			{
				if(DevicesSrc.Count > 0)
				{
					foreach(ComboObject SG in DevicesSrc)
					{
						AudioSources.Add(new ComboObject(SG.Display,SG.Value));
					}
				}
				else
				{
					if(AddDisabled)
					{
						AudioSources.Add(new ComboObject("Disabled",-1));
					}
					foreach(SimpleGrid TempSimple in GetVideoEncodingDevices(false))
					{
						try
						{
							// Each device is probed through GetTVSources, which builds and resets
							// a temporary encoder. A TV probe that fails, on a device without a
							// tuner, lists no inputs and leaves the device out.
							if(GetTVSources(TempSimple.ItemName,CheckIsTV).Count == 0 && CheckIsTV) continue;
							AudioSources.Add(new ComboObject(TempSimple.ItemName,TempSimple.ItemID));
						}
						catch{}
					}
					if(CheckIsTV)
					{
						TVSources = AudioSources;
					}
					else
					{
						VideoSources = AudioSources;
					}
				}
				return AudioSources;
			}
			catch
			{
				return AudioSources;
			}
		}

		/// <summary>
		/// Lists video-capable DEVICE plugins, skipping file-transfer, audio and script media
		/// types. Names are de-duplicated with the Hashtable, and the first plugin to report a name
		/// keeps it. Exceptions are not caught here, but the temporary encoder is always reset.
		/// </summary>
		public ArrayList GetVideoEncodingDevices(bool AddFile)
		{
			ArrayList objArrList = new ArrayList();
			WMEncoderLib.WMEncoder objEncoder = null;
			try
			{
				objEncoder = new WMEncoderLib.WMEncoderClass();
				WMEncoderLib.IWMEncPluginInfo objPlugInInfo;
				string strSchemeType;
				SimpleGrid objGrid = new SimpleGrid();
				Hashtable objTemp = new Hashtable();
				WMEncoderLib.IWMEncSourcePluginInfoManager objSrcPlugInMgr =
					objEncoder.SourcePluginInfoManager;
				for(int i = 0;i<objSrcPlugInMgr.Count;i++)
				{
					objPlugInInfo = objSrcPlugInMgr.Item(i);
					strSchemeType = objPlugInInfo.SchemeType;
					if(strSchemeType == "DEVICE" )
					{
						if (WMENC_SOURCE_TYPE.WMENC_FILETRANSFER != objPlugInInfo.MediaType)
						{
							if (WMENC_SOURCE_TYPE.WMENC_AUDIO != objPlugInInfo.MediaType)
							{
								if (WMENC_SOURCE_TYPE.WMENC_SCRIPT != objPlugInInfo.MediaType)
								{
									for(int j = 0; j < objPlugInInfo.Count;j++)
									{
										if(objTemp[objPlugInInfo.Item(j)] == null)
										{
											objGrid.ItemID = j;
											objGrid.ItemName = objPlugInInfo.Item(j);
											// SimpleGrid is a struct, so Add stores a copy and
											// reusing objGrid does not alter earlier entries.
											objArrList.Add(objGrid);
											objTemp.Add(objPlugInInfo.Item(j),objPlugInInfo.Item(j));
										}
									}
								}
							}
						}
					}
				}
				if(AddFile)
				{
					objGrid.ItemID = -2;
					objGrid.ItemName = "File";
					objArrList.Add(objGrid);
				}
				return objArrList;
			}
		
			finally
			{
				if(objEncoder != null)
				{
					objEncoder.Reset();
				}
			}
		}
		/// <summary>
		/// Uses the same caching rules as GetVideoDevices. "Disabled" (-1) and "File" (-2) come
		/// before the devices. If probing throws, the partial list is returned and is not cached.
		/// </summary>
		public ArrayList GetCDAudioDevices(bool AddDisabled,bool AddFile)
		{
			ArrayList AudioSrc=this.AudioSources;
			ArrayList AudioSources = new ArrayList();
			try
			{
				if(AudioSrc.Count > 0)
				{
					foreach(ComboObject SG in AudioSrc)
					{
						AudioSources.Add(new ComboObject(SG.Display,SG.Value));
					}
				}
				else
				{
					if(AddDisabled)
					{
						AudioSources.Add(new ComboObject("Disabled",-1));
					}
					if(AddFile)
					{
						AudioSources.Add(new ComboObject("File",-2));
					}
					foreach(SimpleGrid TempSimple in GetAudioEncodingDevices())
					{
						AudioSources.Add(new ComboObject(TempSimple.ItemName,TempSimple.ItemID));
					}
					this.AudioSources = AudioSources;
				}
				return AudioSources;
			}
			catch
			{
				return AudioSources;
			}
		}
		/// <summary>
		/// Lists every input of each DEVICE plugin whose media type is audio, with no
		/// de-duplication.
		/// </summary>
		public ArrayList GetAudioEncodingDevices()
		{
			ArrayList objArrList = new ArrayList();
			WMEncoderLib.WMEncoder objEncoder = null;
			try
			{
				objEncoder = new WMEncoderLib.WMEncoderClass();
				WMEncoderLib.IWMEncPluginInfo objPlugInInfo;
				string strSchemeType;
				SimpleGrid objGrid = new SimpleGrid();
				WMEncoderLib.IWMEncSourcePluginInfoManager objSrcPlugInMgr =
					objEncoder.SourcePluginInfoManager;
				for(int i = 0;i<objSrcPlugInMgr.Count;i++)
				{
					objPlugInInfo = objSrcPlugInMgr.Item(i);
					strSchemeType = objPlugInInfo.SchemeType;
					if(strSchemeType == "DEVICE" )
					{
						if (WMENC_SOURCE_TYPE.WMENC_AUDIO == objPlugInInfo.MediaType)
						{
							for(int j = 0; j < objPlugInInfo.Count;j++)
							{
								objGrid.ItemID = j;
								objGrid.ItemName = objPlugInInfo.Item(j);
								objArrList.Add(objGrid);
							}
						}
					}
				}
				return objArrList;
			}
			finally
			{
				if(objEncoder != null)
				{
					objEncoder.Reset();
				}
			}
		}
		/// <summary>
		/// Probes one capture device with a throwaway encoder: a single video source, and a profile
		/// with one 200000-bit audience, prepared for encoding. Its inputs are then listed with
		/// their index as the value. Any failure yields the inputs collected so far, often none.
		/// </summary>
		public ArrayList GetTVSources(string Source,bool CheckTVChannel)
		{
			ArrayList objArrList = new ArrayList();
			WMEncoderLib.WMEncoder objEncoder = null;
			try
			{
				objEncoder = new WMEncoderLib.WMEncoderClass();
				WMEncoderLib.IWMEncSourceGroupCollection objSrcGrpColl =
					objEncoder.SourceGroupCollection;
				WMEncoderLib.IWMEncSourceGroup objSrcGrp;
				WMEncoderLib.IWMEncVideoSource2 objVidSrc;
				objSrcGrp = objSrcGrpColl.Add(Guid.NewGuid().ToString());
				objVidSrc = (WMEncoderLib.IWMEncVideoSource2)
					objSrcGrp.AddSource(WMEncoderLib.WMENC_SOURCE_TYPE.WMENC_VIDEO);
				objVidSrc.SetInput("DEVICE://"+Source,"","");

				WMEncoderLib.IWMEncProfileCollection objProfCol=
					objEncoder.ProfileCollection;
				WMEncoderLib.WMEncProfile2Class objEncProf = new WMEncProfile2Class();
				objEncProf.ProfileName = "Teting Dynamic Profile";
				 objEncProf.set_VBRMode(WMEncoderLib.WMENC_SOURCE_TYPE.WMENC_VIDEO,0,WMEncoderLib.WMENC_PROFILE_VBR_MODE.WMENC_PVM_NONE);
				objEncProf.CompatibilityMode = WMEncoderLib.WMENC_PROFILE_COMPATIBILITY.WMENC_PROFILECOMPATIBILITY_WME;
				objEncProf.ContentType = 17;
				objEncProf.AddAudience(200000);
				objSrcGrp.Profile = objEncProf;
				objEncoder.PrepareToEncode(true);
				if(CheckTVChannel)
				{
					// Setting a channel throws on a device with no tuner, so a TV check returns an
					// empty list for such devices.
					objVidSrc.Channel = 4;
				}
				IWMEncInputCollection objInputCol =
					objVidSrc.EnumerateInputs();
				for(short i = 0; i < objInputCol.Count;i++)
				{
					objArrList.Add(new ComboObject((string)objInputCol.Item(i),(short)i));
				}
			}
			catch(Exception Er)
			{
				Er.Message.ToString();
			}
			finally
			{
				if(objEncoder != null)
				{
					objEncoder.Reset();
				}

			}
			return objArrList;
		}

		private void EncoderCore_OnDeviceControlStateChange(WMENC_DEVICECONTROL_STATE enumState, String bstrName, String bstrScheme)
		{
		
		}
	}
}
