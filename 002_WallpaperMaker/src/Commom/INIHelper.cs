/*
 * Reads and writes settings in the file at PathAPI.INI through the Windows private-profile
 * functions, one key in one section per call.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Wallpaper.Maker.Commom
{
    class INIHelper
    {

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        public static void Write(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, PathAPI.INI);
        }
        public static string Read(string Section, string Key)
        {
            StringBuilder temp = new StringBuilder(500);
            // A missing key, section or file all yield the empty default. The 500-character buffer
            // means longer values come back cut short.
            GetPrivateProfileString(Section, Key, "", temp, 500, PathAPI.INI);
            return temp.ToString();
        }

        internal static T Read<T>(string Section,string Key)
        {
            StringBuilder temp = new StringBuilder(500);
            GetPrivateProfileString(Section, Key, "", temp, 500, PathAPI.INI);
            // Blank or unconvertible text gives default(T). Reading abc as int returns 0, and an
            // absent key read as bool returns false.
            try
            {
                string res = temp.ToString();
                if (!string.IsNullOrWhiteSpace(res))
                    return (T)Convert.ChangeType(res, typeof(T));
                else
                    return default;
            }
            catch (Exception)
            {
                return default;
            }
        }
        /// <summary>
        /// Declared as an instance member, so a caller needs an INIHelper object to use it.
        /// </summary>
        public bool ExistINIFile()
        {
            return File.Exists(PathAPI.INI);
        }
    }
}
