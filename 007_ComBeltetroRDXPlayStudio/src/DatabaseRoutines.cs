/*
 * Keeps the program's profile, TV and AUX settings in one typed DataSet that is loaded from and
 * saved to a single XML file. The file path comes from a registry value, or a file beside the
 * assembly when that value is missing. Each add, delete and update first changes the in-memory
 * tables and then rewrites the whole file through SaveDB, returning false on any exception. The
 * lookup methods read the same shared dataset, so rows they return reflect edits made through this
 * class. ComboObject pairs a display text with any value.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Windows.Forms;

using Microsoft.Win32; // For registry


namespace Com.Beltetro.RD.XPlayStudio
{
    /// <summary>
    /// Pairs a caption with an arbitrary value; because ToString returns the caption, any code that
    /// formats the object as text, such as a list control, shows Display rather than Value.
    /// </summary>
    public class ComboObject
    {
        object val;
        string display;

        public ComboObject(string disp, object myvalue)
        {
            display = disp;
            val = myvalue;
        }

        public object Value
        {
            get { return val; }
            set { val = value; }
        }
        

        public string Display
        {
            get { return display; }
            set { display = value; }
        }
        

        public override string ToString()
        {
            return display;
        }
    }

    public class DatabaseRoutines
    {
        /// <summary>
        /// Name of the registry value under GlobalDeclarations.REG_PATH that overrides the default
        /// database file location.
        /// </summary>
        public const string DBPATH_KEY = "DBPath";


        /// <summary>
        /// The single in-memory copy of all tables; every method below reads or changes this
        /// instance.
        /// </summary>
        protected DsXPlayStudio GlobalDS;
        /// <summary>
        /// Set only when the constructor throws, and never cleared, so every later SaveDB on this
        /// instance returns false even though in-memory edits still go through.
        /// </summary>
        private bool LoadFailed;

        public DsXPlayStudio XPlayStudioDS
        {
            get { return GlobalDS; }
        }

        /// <summary>
        /// If ReadDBPath yields an empty string, File.Exists is false and the WriteXml inside
        /// SaveDB throws; SaveDB catches that and returns false, so LoadFailed stays unset.
        /// </summary>
        public DatabaseRoutines()
        {
            try
            {
                GlobalDS = new DsXPlayStudio();

                // When no file exists yet, an empty dataset is written out so that the file is
                // there on the next start. A file that fails to load leaves the dataset empty or
                // partly read, and is never written over: SaveDB then returns false.
                if (File.Exists(ReadDBPath))
                    GlobalDS.ReadXml(ReadDBPath);
                else
                {
                    GlobalDS = new DsXPlayStudio();
                    SaveDB();
                }
            }
            catch
            {
                LoadFailed = true;
            }
        }

        /// <summary>
        /// Worked again on each access, so a registry change is picked up by the next save. If an
        /// exception occurs before DefaultPath is assigned the result is "", and afterwards it is
        /// DefaultPath.
        /// </summary>
        private string ReadDBPath
        {
            get
            {
                string path = "";
                RegistryKey myReg = null;

                try
                {
                    myReg = Registry.LocalMachine.OpenSubKey(GlobalDeclarations.REG_PATH);

                    string mymainpath = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;
                    mymainpath = new Uri(mymainpath).LocalPath;

                    string DefaultPath = Path.GetDirectoryName(mymainpath) + "\\DBXPlayStudio.xml";

                    path = DefaultPath;

                    if (myReg != null)
                    {
                        // GetValue returns DefaultPath when the value is absent; a value that is
                        // not a string makes the cast throw, which the empty catch swallows,
                        // leaving path as DefaultPath.
                        path = (string)myReg.GetValue(DBPATH_KEY, DefaultPath);
                    }
                }
                catch { }
                finally
                {
                    // Closes the key on both the success path and the exception path.
                    if (myReg != null) myReg.Close();
                }
                
                return path;
            }
        }

        public bool SaveDB()
        {
            try
            {
                if (LoadFailed) return false;
                // Rewrites the entire file with the current rows; rows marked deleted are not
                // written.
                GlobalDS.WriteXml(ReadDBPath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The row must have been created from this dataset's table, for example by
        /// NewProfileInfoRow; otherwise adding it throws and the method returns false. The row
        /// stays in memory even if the save then fails.
        /// </summary>
        public bool SaveRecord(DsXPlayStudio.ProfileInfoRow NewRow)
        {
            try
            {
                GlobalDS.ProfileInfo.AddProfileInfoRow(NewRow);
                return SaveDB();
            }
            catch
            {
                return false;
            }
        }

        public bool SaveRecord(DsXPlayStudio.TVInfoRow NewRow)
        {
            try
            {
                GlobalDS.TVInfo.AddTVInfoRow(NewRow);
                return SaveDB();
            }
            catch
            {
                return false;
            }
        }

        public bool SaveRecord(DsXPlayStudio.AUXInfoRow NewRow)
        {
            try
            {
                GlobalDS.AUXInfo.AddAUXInfoRow(NewRow);
                return SaveDB();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Delete marks an existing row as deleted (a row added since the last AcceptChanges is
        /// removed outright), so it is left out of Select results and of the saved XML.
        /// </summary>
        public bool DeleteRecord(DsXPlayStudio.ProfileInfoRow DeleteRow)
        {
            try
            {
                DeleteRow.Delete();
                return SaveDB();
            }
            catch
            {
                return false;
            }
        }

        public bool DeleteProfileInfo(Guid ProfileID)
        {
            try
            {

                // ToString("B") gives the braces form, e.g.
                // {00000000-0000-0000-0000-000000000000}, so this matches only rows whose ID text
                // is stored that way.
                DsXPlayStudio.ProfileInfoRow[] Info = (DsXPlayStudio.ProfileInfoRow[])GlobalDS.ProfileInfo.Select("ProfileID = '"
                    + ProfileID.ToString("B") + "'");

                if (Info.Length > 0)
                {
                    // Only the first match is deleted. DeleteRecord has already saved once; the
                    // result returned is that of this second save.
                    DeleteRecord(Info[0]);
                    return SaveDB();
                }
                // No matching row: nothing is changed or written.
                return false;
            }
            catch
            {
                return false;
            }
        }

        public bool DeleteRecord(DsXPlayStudio.TVInfoRow DeleteRow)
        {
            try
            {
                DeleteRow.Delete();
                return SaveDB();
            }
            catch
            {
                return false;
            }
        }

        public bool DeleteTVInfo(Guid TVInfoID)
        {
            try
            {

                DsXPlayStudio.TVInfoRow[] Info = (DsXPlayStudio.TVInfoRow[])GlobalDS.TVInfo.Select("TVInfoID = '"
                    + TVInfoID.ToString("B") + "'");

                if (Info.Length > 0)
                {
                    DeleteRecord(Info[0]);
                    return SaveDB();
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public bool DeleteRecord(DsXPlayStudio.AUXInfoRow DeleteRow)
        {
            try
            {
                DeleteRow.Delete();
                return SaveDB();
            }
            catch
            {
                return false;
            }
        }

        public bool DeleteAUXInfo(Guid AUXID)
        {
            try
            {
                DsXPlayStudio.AUXInfoRow[] Info = (DsXPlayStudio.AUXInfoRow[])GlobalDS.AUXInfo.Select("AUXID = '"
                    + AUXID.ToString("B") + "'");

                if (Info.Length > 0)
                {
                    DeleteRecord(Info[0]);
                    return SaveDB();
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        //UPDATE SECTION ----------
        public bool UpdateProfileInfo(DsXPlayStudio.ProfileInfoRow UpdatedRow)
        {
            try
            {
                // Builds the filter from the ID's own string form instead of ToString("B").
                // UpdatedRow can be a detached row; only its values are read.
                DsXPlayStudio.ProfileInfoRow[] Info = (DsXPlayStudio.ProfileInfoRow[])GlobalDS.ProfileInfo.Select("ProfileID = '"
                    + UpdatedRow.ProfileID + "'");

                if (Info.Length > 0)
                {
                    // Copies just Name and Description; the ID and any other columns of the stored
                    // row keep their values.
                    Info[0].Name = UpdatedRow.Name;
                    Info[0].Description = UpdatedRow.Description;

                    return SaveDB();
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Despite the name, this overload updates the TV settings row found by TVInfoID, copying
        /// its four source and channel columns.
        /// </summary>
        public bool UpdateProfileInfo(DsXPlayStudio.TVInfoRow UpdatedRow)
        {
            try
            {

                DsXPlayStudio.TVInfoRow[] Info = (DsXPlayStudio.TVInfoRow[])GlobalDS.TVInfo.Select("TVInfoID = '"
                    + UpdatedRow.TVInfoID + "'");

                if (Info.Length > 0)
                {
                    Info[0].SourceAudio = UpdatedRow.SourceAudio;
                    Info[0].SourceVideo = UpdatedRow.SourceVideo;
                    Info[0].TVChannel = UpdatedRow.TVChannel;
                    Info[0].TVInputSource = UpdatedRow.TVInputSource;

                    return SaveDB();
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public bool UpdateAUXInfo(DsXPlayStudio.AUXInfoRow UpdatedRow)
        {
            try
            {
                DsXPlayStudio.AUXInfoRow[] Info = (DsXPlayStudio.AUXInfoRow[])GlobalDS.AUXInfo.Select("AUXID = '"
                    + UpdatedRow.AUXID + "'");

                if (Info.Length > 0)
                {
                    // Copies Name, the two source strings and InputSource onto the stored row;
                    // AUXID is unchanged.
                    Info[0].Name = UpdatedRow.Name;
                    Info[0].SourceAudio = UpdatedRow.SourceAudio;
                    Info[0].SourceVideo = UpdatedRow.SourceVideo;
                    Info[0].InputSource = UpdatedRow.InputSource;

                    return SaveDB();
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns an empty array both when nothing matches and when the query throws, so callers
        /// cannot tell the two apart.
        /// </summary>
        public DsXPlayStudio.ProfileInfoRow[] SelectProfile(Guid ProfileID)
        {
            try
            {
                DsXPlayStudio.ProfileInfoRow[] Info = (DsXPlayStudio.ProfileInfoRow[])GlobalDS.ProfileInfo.Select("ProfileID = '"
                    + ProfileID.ToString("B") + "'");

                return Info;
            }
            catch
            {
                return (new DsXPlayStudio.ProfileInfoRow[0]);
            }
        }

        /// <summary>
        /// Returns the first stored TV row if there is one. Otherwise it returns a new row holding
        /// defaults (input -1, channel 4, audio and video "Disabled") that is not in the table; it
        /// is kept only if the caller passes it to SaveRecord.
        /// </summary>
        public DsXPlayStudio.TVInfoRow SelectTVInfo()
        {
            try
            {
                if (GlobalDS.TVInfo.Count > 0)
                    return GlobalDS.TVInfo[0];

                DsXPlayStudio.TVInfoRow Info = GlobalDS.TVInfo.NewTVInfoRow();
                Info.TVInputSource = -1;
                Info.TVChannel = 4;
                Info.TVInputSource = -1;
                
                Info.SourceAudio = "Disabled";
                Info.SourceVideo = "Disabled";

                return Info;
            }
            catch
            {
                // Same defaults as the no-row path, so a caller always receives a usable row.
                DsXPlayStudio.TVInfoRow Info = GlobalDS.TVInfo.NewTVInfoRow();
                Info.TVInputSource = -1;
                Info.TVChannel = 4;
                Info.TVInputSource = -1;

                Info.SourceAudio = "Disabled";
                Info.SourceVideo = "Disabled";

                return Info;
            }
        }

        /// <summary>
        /// Returns the dataset's own table, so edits to its rows change GlobalDS and reach the file
        /// at the next SaveDB.
        /// </summary>
        public DsXPlayStudio.ProfileInfoDataTable SelectProfile()
        {
            try
            {
                return GlobalDS.ProfileInfo;
            }
            catch
            {
                return new DsXPlayStudio.ProfileInfoDataTable();
            }
        }

        /// <summary>
        /// Same braces-form lookup as SelectProfile; an empty array means no match or an error.
        /// </summary>
        public DsXPlayStudio.AUXInfoRow[] SelectAUXInfo(Guid AUXID)
        {
            try
            {
                DsXPlayStudio.AUXInfoRow[] Info = (DsXPlayStudio.AUXInfoRow[])GlobalDS.AUXInfo.Select("AUXID = '"
                    + AUXID.ToString("B") + "'");

                return Info;
            }
            catch
            {
                return (new DsXPlayStudio.AUXInfoRow[0]);
            }
        }

        /// <summary>
        /// Returns the shared AUXInfo table itself, as the ProfileInfo overload does.
        /// </summary>
        public DsXPlayStudio.AUXInfoDataTable SelectAUXInfo()
        {
            try
            {
                return GlobalDS.AUXInfo;
            }
            catch
            {
                return (new DsXPlayStudio.AUXInfoDataTable());
            }
        }
    }
}
