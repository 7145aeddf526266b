/*
 * Keeps string key/value settings in the first table of a DataSet, saved as XML in XPConfig.cfg
 * inside the folder given to the constructor. Construction loads the file, or creates it with one
 * SKIN_FILE row. GetValue reads only from memory, while SetValue changes the table and rewrites
 * the whole file at once.
 */
using System;
using System.Data;
using System.IO;

namespace Com.Beltetro.RD.XPlayCommander {
    public class ConfigClass {
        DataSet dsConfig;
        string AppPath = "";

        public ConfigClass(string FilePath) {
            dsConfig = new DataSet();
            // FilePath must end with a separator: C:\App\ gives C:\App\XPConfig.cfg, but C:\App
            // gives C:\AppXPConfig.cfg.
            AppPath = FilePath + "XPConfig.cfg";
            OpenConfig();
        }

        private void OpenConfig() {

            if (File.Exists(AppPath))
                dsConfig.ReadXml(AppPath);
            else {
                DataTable dtConfig = new DataTable("XConfig");
                DataColumn dtColKey = new DataColumn("Key", typeof(string));
                DataColumn dtColValue = new DataColumn("Value", typeof(string));

                dtConfig.Columns.Add(dtColKey);
                dtConfig.Columns.Add(dtColValue);

                DataRow drNew = dtConfig.NewRow();
                drNew[0] = "SKIN_FILE";
                drNew[1] = AppPath;

                dtConfig.Rows.Add(drNew);
                dsConfig.Tables.Add(dtConfig);

                dsConfig.AcceptChanges();
                SaveConfig();
            }
        }

        private void SaveConfig() {

            dsConfig.AcceptChanges();
            dsConfig.WriteXml(AppPath);

        }

        public string GetValue(string Key, string DefaultValue) {

            // Single quotes are doubled for the Select filter, so O'Neil is matched as 'O''Neil'.
            // A null key searches for an empty one, and only the first match counts.
            DataRow[] DRs = dsConfig.Tables[0].Select("Key = '" + (Key ?? "").Replace("'", "''") + "'");
            if (DRs.Length > 0)
                return DRs[0][1].ToString();
            else
                return DefaultValue;

        }

        public bool SetValue(string Key, string Value) {

            try {
                DataRow[] DRs = dsConfig.Tables[0].Select("Key = '" + (Key ?? "").Replace("'", "''") + "'");
                if (DRs.Length > 0) {
                    DRs[0][1] = Value;
                } else {
                    DataRow drNew = dsConfig.Tables[0].NewRow();
                    drNew[0] = Key;
                    drNew[1] = Value;
                    dsConfig.Tables[0].Rows.Add(drNew);
                }

                dsConfig.AcceptChanges();
                SaveConfig();

                return true;
            } catch {
                // Any failure, including a write error after the row was changed, yields false,
                // and the in-memory change is not undone.
                return false;
            }

        }


    }

}
