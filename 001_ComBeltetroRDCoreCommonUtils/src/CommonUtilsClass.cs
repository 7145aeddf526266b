/*
 * Reads, writes, tests and deletes values under HKEY_LOCAL_MACHINE. One set of overloads works
 * under REG_PATH plus the REG_KEY suffix, which callers set first; the other set takes a full
 * subkey path as Node. Each method opens its own key handle and closes it in finally. Failures are
 * swallowed: tests return false, reads return null, and writes and deletes do nothing. The
 * DefaultValue overloads of ReadReg call the plain forms and substitute the default only when the
 * result is null.
 */
namespace Com.Beltetro.RD.Core.CommonUtils
{
	using System;
	using Microsoft.Win32;

	public class CommonUtilsClass
	{
		public CommonUtilsClass() {}

		/// <summary>
		/// Ends with a backslash so that appending REG_KEY forms a nested subkey path. While
		/// REG_KEY is empty, the methods work on REG_PATH itself.
		/// </summary>
		public const string REG_PATH = @"SOFTWARE\BELTETRO\";
		private string lREG_KEY = "";
		public string FullRegPath{
			get{
				return REG_PATH + lREG_KEY;
			}
		}
		public string REG_KEY {
			get{
				return lREG_KEY;
			}
			set{
				lREG_KEY = value;
			}
		}

		/// <summary>
		/// Returns true only if the key opens and holds a value named Key. A missing key, a missing
		/// value or any exception, such as denied access, all give false.
		/// </summary>
		public bool RegExists(string Key) {
		
			RegistryKey rk = null;
			try{
                rk = Registry.LocalMachine.OpenSubKey(REG_PATH + lREG_KEY);
				if (rk != null) {

					if (rk.GetValue(Key) != null){
				
						return true;
					}
					else{

						return false;
					}
				}
				else{

					return false;
				}
			}
			catch{
				return false;
			}
			finally {
				if (rk != null) rk.Close();
			}

		}
		public bool RegExists(string Node,string Key) {
			
			RegistryKey rk = null;
			try{
				rk = Registry.LocalMachine.OpenSubKey(Node);
				if (rk != null) {

					if (rk.GetValue(Key) != null){
						
						return true;
					}
					else{

						return false;
					}
				}
				else{

					return false;
				}
			}
			catch{
				return false;
			}
			finally {
				if (rk != null) rk.Close();
			}

		}
		/// <summary>
		/// CreateSubKey makes the whole path if it is missing, so the first save creates the key.
		/// Errors such as lacking write access to HKLM are dropped.
		/// </summary>
		public void SaveReg(string Key,object KeyValue) {
			
			RegistryKey rk = null;
			try{
				rk = Registry.LocalMachine.CreateSubKey(REG_PATH + lREG_KEY);
				rk.SetValue(Key,KeyValue);
			}
			catch{

				//nothing
			}
			finally {
				if (rk != null) rk.Close();
			}
		}
		public void SaveReg(string Node,string Key,object KeyValue) {

			RegistryKey rk = null;
			try{
                rk = Registry.LocalMachine.CreateSubKey(Node);
				rk.SetValue(Key,KeyValue);
			}
			catch{

				//nothing
			}
			finally {
				if (rk != null) rk.Close();
			}
		}
		public void DeleteReg(string Node, string Key) {

			RegistryKey rk = null;
			try{
				// Opened writable because DeleteValue needs write access. The false argument means
				// a missing value raises no error.
				rk = Registry.LocalMachine.OpenSubKey(Node,true);
                if (rk != null) rk.DeleteValue(Key, false);
			}
			catch{

				//nothing
			}
			finally {
				if (rk != null) rk.Close();
			}
		}
        public void DeleteReg(string Key)
        {

            RegistryKey rk = null;
            try
            {
                rk = Registry.LocalMachine.OpenSubKey(REG_PATH + lREG_KEY, true);
                if (rk != null) rk.DeleteValue(Key, false);
            }
            catch
            {
                //nothing
            }
            finally
            {
                if (rk != null) rk.Close();
            }
        }
		/// <summary>
		/// Only an absent value, an absent key or a read error yields DefaultValue. A stored value
		/// is returned unchanged, whatever its type.
		/// </summary>
		public object ReadReg(string Key,object DefaultValue) {
					
			object o = ReadReg(Key);
			if (o == null) {return DefaultValue;}
			else {return o;}
		}
		public object ReadReg(string Key) {
		
			RegistryKey rk = null;
			try{

				rk = Registry.LocalMachine.OpenSubKey(REG_PATH + lREG_KEY);
				// GetValue returns the raw registry object, for example a string for REG_SZ, so
				// callers do their own conversion.
				if (rk != null) {return rk.GetValue(Key);}
					else {return null;}
			}
			catch{
				return null;
			}
			finally {
				if (rk != null) rk.Close();
			}

		}
		public object ReadReg(string Node,string Key,object DefaultValue) {
			
			object o = ReadReg(Node,Key);
			if (o == null) {return DefaultValue;}
			else {return o;}
		}
		public object ReadReg(string Node,string Key) {
			
			RegistryKey rk = null;
			try{
				rk = Registry.LocalMachine.OpenSubKey(Node);
				if (rk != null) {return rk.GetValue(Key);}
				else {return null;}
			}
			catch{
				return null;
			}
			finally {
				if (rk != null) rk.Close();
			}

		}
    }
}
