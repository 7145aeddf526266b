/*
 * Stores string key/value settings in XPConfig.cfg, an XML file. The constructor loads the file if
 * it exists. Otherwise it builds an XConfig table with a default skin-file entry and writes it
 * out. GetValue and SetValue filter the first table by key, and every successful SetValue rewrites
 * the whole file.
 */
using System;
using System.IO;
using System.Resources;
using System.Data;

namespace Com.Beltetro.RD.XPlayCommander
{
	public class ConfigClass
	{
		private DataSet dsConfig;
		private string AppPath = "";

		public ConfigClass(string FilePath)
		{
			dsConfig = new DataSet();
			// FilePath is joined without a separator, so it must already end with one.
			this.AppPath = FilePath + "XPConfig.cfg";
			this.OpenConfig();
		}
		private void OpenConfig()
		{
            if (File.Exists(this.AppPath))
			{
				// An existing file supplies the whole schema; the other methods assume its first
				// table has the key in column 0 and the value in column 1.
				this.dsConfig.ReadXml(this.AppPath);
				return;
			}
   			DataTable tl = new DataTable("XConfig");
			
			DataColumn cl1 = new DataColumn("Key",typeof(string));
			DataColumn cl2 = new DataColumn("Value",typeof(string));
			
   			tl.Columns.Add(cl1);
			tl.Columns.Add(cl2);

			DataRow row = tl.NewRow();
			row[0] = GlobalDeclarations.KEY_SKIN_FILE;
			row[1] = GlobalDeclarations.GetAppPath() + "XDefault.xsk";			
			tl.Rows.Add(row);

            this.dsConfig.Tables.Add(tl);
            this.dsConfig.AcceptChanges();
			this.SaveConfig();
		
		}
		private void SaveConfig()
		{
			this.dsConfig.AcceptChanges();
			this.dsConfig.WriteXml(this.AppPath);
		}
		/// <summary>
		/// Doubles single quotes so a key stays inside the filter literal. For example, O'Neil
		/// becomes O''Neil.
		/// </summary>
		private static string EscapeFilterValue(string Value)
		{
			return Value == null ? null : Value.Replace("'", "''");
		}
		public string GetValue(string Key,string DefaultValue)
		{
			// With duplicate keys, only the first match is read.
			DataRow[] row = this.dsConfig.Tables[0].Select("Key = '" + EscapeFilterValue(Key) + "'");
			if (row.Length > 0)
			{
				return row[0][1].ToString();
			}
			else
			{
				return DefaultValue;
			}
		}
		/// <summary>
		/// Updates the first matching row or appends a new one, then saves. Any failure, including
		/// a write error, returns false.
		/// </summary>
		public bool SetValue(string Key,string Value)
		{
			try
			{
				DataRow[] row = this.dsConfig.Tables[0].Select("Key = '" + EscapeFilterValue(Key) + "'");
				if (row.Length > 0)
				{
					row[0][1] = Value;
				}
				else
				{
					DataRow r = this.dsConfig.Tables[0].NewRow();
					r[0] = Key;
					r[1] = Value;
					this.dsConfig.Tables[0].Rows.Add(r);
				}
				this.dsConfig.AcceptChanges();
				this.SaveConfig();
				return true;
			}
			catch
			{
				return false;
			}
		}


	}
}
