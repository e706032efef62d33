/*
 * Reads and writes the game's conquer.ini through the Win32 profile-string calls, and swaps a
 * fixed set of its options for online play and back. setVarsForOnline snapshots thirteen values
 * into one '='-joined string before overwriting them. setOriginalVars() restores from that
 * snapshot, so it must run after setVarsForOnline, or the split hits a null string.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Text;
namespace DrasaNia
{
	public class drasaNiaIni
	{
		#region Variables
		[DllImport("kernel32")]
		private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
		[DllImport("kernel32")]
		private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
		/// <summary>
		/// Same thirteen-field '='-separated layout as the snapshot; field 0 sits in the Resolution
		/// slot, which setOriginalVars never writes.
		/// </summary>
		public const string onlineVars = "2=0=0=0=6=0=0=0=0=0=0=0=0";
		private string path;
		private string originalVars;
		#endregion Variables
		
		#region Methods
		public drasaNiaIni(string cc95path)
		{
			// Derives the ini path from the executable path: a quoted D:\Games\C&C95.exe becomes
			// D:\Games\conquer.ini. The match is case-sensitive.
			path = cc95path.Replace("C&C95.exe", "conquer.ini").Replace("\"", "");
		}
		
		public void IniWriteValue(string Section, string Key, string Value)
		{
			WritePrivateProfileString(Section, Key, Value, this.path);
		}
		
		public string IniReadValue(string Section, string Key)
		{
			StringBuilder returncode = new StringBuilder(255);
			// A missing key yields the empty default, and values longer than the 255-character
			// buffer come back cut short.
			GetPrivateProfileString(Section, Key, "", returncode, 255, this.path);
			return returncode.ToString();
		}
		
		public void setVarsForOnline()
		{
			originalVars = IniReadValue("Options", "Resolution");
			originalVars += "=" + IniReadValue("Options", "HardwareFills");
			originalVars += "=" + IniReadValue("Options", "VideoBackBuffer");
			originalVars += "=" + IniReadValue("Options", "Compatibility");
			originalVars += "=" + IniReadValue("Advanced", "LANPlayers");
			originalVars += "=" + IniReadValue("Advanced", "ParanoidAI");
			originalVars += "=" + IniReadValue("Advanced", "WheeledRotation");
			originalVars += "=" + IniReadValue("Advanced", "SeparateHelipad");
			originalVars += "=" + IniReadValue("Advanced", "MCVUndeploy");
			originalVars += "=" + IniReadValue("Advanced", "NoBibs");
			originalVars += "=" + IniReadValue("Advanced", "CombatIQ");
			originalVars += "=" + IniReadValue("Advanced", "TiberiumOverrun");
			originalVars += "=" + IniReadValue("Advanced", "Funpark");
			
			setOriginalVars(onlineVars);
		}
		
		public void setOriginalVars()
		{
			setOriginalVars(this.originalVars);
		}
		
		public void setOriginalVars(string originalVariables)
		{
			// Expects at least thirteen fields; index 0 is read but not written back, so
			// Resolution is left as it is.
			string[] org = originalVariables.Split(new string[] { "=" }, StringSplitOptions.None);
			
			IniWriteValue("Options",  "HardwareFills",      org[1]);
			IniWriteValue("Options",  "VideoBackBuffer",    org[2]);
			IniWriteValue("Options",  "Compatibility",      org[3]);
			IniWriteValue("Advanced", "LANPlayers",         org[4]);
			IniWriteValue("Advanced", "ParanoidAI",         org[5]);
			IniWriteValue("Advanced", "WheeledRotation",    org[6]);
			IniWriteValue("Advanced", "SeparateHelipad",    org[7]);
			IniWriteValue("Advanced", "MCVUndeploy",        org[8]);
			IniWriteValue("Advanced", "NoBibs",             org[9]);
			IniWriteValue("Advanced", "CombatIQ",           org[10]);
			IniWriteValue("Advanced", "TiberiumOverrun",    org[11]);
			IniWriteValue("Advanced", "Funpark",            org[12]);
		}
		
		public string getOriginalVars()
		{
			return originalVars;
		}
		
		#region getPath
		public string getPath()
		{
			return path;
		}
		#endregion getPath
		#endregion Methods
	}
}
