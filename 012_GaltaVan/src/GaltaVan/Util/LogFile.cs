using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace GaltaVan.Util
{
    public class LogFile
    {
        public enum LogLevel { eFatal, eError, eWarning, eInfo, eDebug } // log level
        string _filePath; // log file path
        bool _disable;
        LogLevel _logLevel = LogLevel.eDebug; // log level

        /// <summary>
        /// User may define custom log file
        /// </summary>
        /// <param name="filePath">Specifies where log file should be stored</param>
        /// <param name="clobber">If true, overwrite existing log file ,else append to log file</param>
        /// <param name="logLevel">specifies what kind of messages should be recorded</param>
        public LogFile(string filePath, bool clobber, LogLevel logLevel) 
        {
            // An empty path falls back to "<exe path>.log". A null path throws here.
            if (filePath.Length == 0) // if empty string, then use default file path in ex directory w/ ex name and .log
                    filePath = System.Windows.Forms.Application.ExecutablePath + ".log";

            // Deletion happens before the header is written, so a clobbered log starts with a
            // fresh header.
            if(clobber) // clear file if user wants to clobber it
                if(FF.FileExists(filePath))
                    FF.FileDelete(filePath);

            FF.DirCreate(FF.GetFilePath(filePath)); // if directory does not exist, create it

            _filePath = filePath; // store file path
            _logLevel = logLevel; // set log level
            LogHeader(filePath, clobber, logLevel); // dump the log header
        }
        public void LogHeader(string filePath, bool clobber, LogLevel logLevel) 
        {
            try 
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                // The file is opened per write and locked with FileShare.None. Any write that
                // fails, such as a concurrent open, is silently dropped.
                using (FileStream fs = new FileStream(_filePath, FileMode.Append, FileAccess.Write, FileShare.None))
                using (StreamWriter writer = new StreamWriter(fs))
                {
                    writer.WriteLine("*****************************************************************");
                    writer.WriteLine(String.Format("Path: {0}", filePath));
                    writer.WriteLine(String.Format("Title: Log File"));
                    writer.WriteLine(String.Format("Overwrite existing file: {0}", clobber));
                    writer.WriteLine(String.Format("LogLevel: {0}", logLevel.ToString()));
                    writer.WriteLine(String.Format("Version: {0}", version.ToString()));
                    writer.WriteLine("*****************************************************************");
                    writer.Flush();
                }
            } 
            catch(Exception) 
            { 
                // cannot log header!! 
            }
        }
        private void LogLine(string filename, string method, string text) 
        {
            try 
            {
                using (FileStream fs = new FileStream( 
                    _filePath, FileMode.Append, 
                    FileAccess.Write, FileShare.None))
                using (StreamWriter writer = new StreamWriter(fs))
                {
                    // The timestamp is 12-hour with AM/PM and a two-digit year, for example
                    // "03/07/24 02:05:09 PM".
                    string msg = string.Format("{0:MM}/{0:dd}/{0:yy} {0:hh}:{0:mm}:{0:ss} {0:tt} ({1}:{2})\t'{3}'",
                        System.DateTime.Now, filename, method, text);
                    // IsLogging rereads the registry and ini file on every line, so the setting
                    // can be switched off while running.
                    if(IsLogging()) 
                    {
                        writer.WriteLine(msg);
                        writer.Flush();
                    }
                }
            } 
            catch(Exception) 
            { 
                // cannot log line!!
            }
        }

        public void LogFatal(string filename, string method, string text)
        { 
            // LogLevel order runs from eFatal = 0 to eDebug = 4. A message is written when its
            // level is at or below the configured one, so eFatal is written at every level.
            if ((int)_logLevel >= (int)LogLevel.eFatal) 
                LogLine(filename, method, text); 
        }
        public void LogError(string filename, string method, string text)
        { 
            if ((int)_logLevel >= (int)LogLevel.eError) 
                LogLine(filename, method, text); 
        }
        public void LogWarning(string filename, string method, string text)
        { 
            if ((int)_logLevel >= (int)LogLevel.eWarning) 
                LogLine(filename, method, text); 
        }
        public void LogInfo(string filename, string method, string text)
        { 
            if ((int)_logLevel >= (int)LogLevel.eInfo) 
                LogLine(filename, method, text); 
        }
        public void LogDebug(string filename, string method, string text)
        { 
            if (_logLevel == LogLevel.eDebug) 
                LogLine(filename, method, text); 
        }

        // Search order: default (.exe path + .log), user registry, local .ini
        public static string GetLogPath() 
        {
            string path = System.Windows.Forms.Application.ExecutablePath +  ".log"; // default log file
            // Later sources override earlier ones, so an ini entry beats the registry, which beats
            // the default.
            GetStringFromRegistry("Path", ref path); // user can override default directory and name via settings in Registry
            GetStringFromIni("Path", ref path); // user can override default directory and name via settings in a custom .ini file 
            return path;
        }
        public static bool Clobber() 
        {
            bool clobber = true; // default to clobber - not keep older log files
            GetBoolFromRegistry("Clobber", ref clobber); // user can override defaults via settings in Registry
            GetBoolFromIni("Clobber", ref clobber); // user can override default via settings in .ini file
            return clobber;
        }
        public static bool IsLogging() 
        {
            bool is_logging = true; // default to recording log messages
            GetBoolFromRegistry("IsLogging", ref is_logging); // user can override default via settings in Registry
            GetBoolFromIni("IsLogging", ref is_logging); // user can override default via settings in .ini file
            return is_logging;
        }
        public static LogLevel GetLogLevel() 
        {
            string str = "debug"; // default message level
            // A registry string is tried first. A DWORD in the range 0 to 3 is used only when no
            // string was read, and any other number leaves "debug".
            if (!GetStringFromRegistry("Level", ref str)) 
            {
                int level = (int)LogLevel.eDebug;
                if (GetDwordFromRegistry("Level", ref level)) 
                {
                    switch (level) 
                    {
                        case (int)LogLevel.eFatal: str = "fatal"; break;
                        case (int)LogLevel.eError: str = "error"; break;
                        case (int)LogLevel.eWarning: str = "warning"; break;
                        case (int)LogLevel.eInfo: str = "info"; break;
                        default: break;
                    }
                }
            }
            // An ini value replaces whatever the registry gave. Unknown text, in any case, falls
            // through to eDebug.
            GetStringFromIni("Level", ref str);
            switch (str.ToLower()) 
            {
                case "fatal": return LogLevel.eFatal;
                case "error": return LogLevel.eError;
                case "warning": return LogLevel.eWarning;
                case "info": return LogLevel.eInfo;
                default: break;
            }
            return LogLevel.eDebug; // default is debug
        }

        // STATIC READ FUNCTIONS
        static bool GetStringFromRegistry(string value, ref string data) 
        {
            try 
            {
                // Settings live under HKEY_CURRENT_USER\LogFile. A missing key or value, or any
                // exception, returns false and leaves data unchanged.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("LogFile")) // open the key
                {
                    if (key != null) 
                    {
                        RegistryValueKind kind = key.GetValueKind(value); // make sure kind is what we expect
                        if (kind != RegistryValueKind.String) 
                            return false; // unexpected value type in Registry
                        data = (string)key.GetValue(value, ""); // read value from Registry
                        return true; // read the string from Registry
                    }
                }
            } 
            catch (Exception) {}
            return false;
        }
        static bool GetDwordFromRegistry(string value, ref int data) 
        {
            try 
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("LogFile")) // open the key
                {
                    if (key != null) 
                    {
                        RegistryValueKind kind = key.GetValueKind(value); // make sure kind is what we expect
                        if (kind != RegistryValueKind.DWord) 
                            return false; // unexpected value type in Registry
                        data = (int)key.GetValue(value, ""); // read value from Registry
                        return true; // read the value from Registry
                    }
                }
            } 
            catch (Exception) 
            {
            }
            return false;
        }
        static bool GetBoolFromRegistry(string value, ref bool data) 
        {
            try 
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("LogFile")) // open the key
                {
                    if (key != null) 
                    {
                        RegistryValueKind kind = key.GetValueKind(value); // make sure kind is what we expect
                        string str; 
                        switch (kind) 
                        {
                            case RegistryValueKind.String:
                                str = (string)key.GetValue(value, ""); // read value from Registry
                                // The strings true/yes/1 and false/no/0 are accepted
                                // case-insensitively. Any other string is rejected and leaves data
                                // as it was.
                                if (str.ToLower() == "true" || str.ToLower() == "yes" || str.ToLower() == "1") 
                                    data = true;
                                else if (str.ToLower() == "false" || str.ToLower() == "no" || str.ToLower() == "0") 
                                    data = false;
                                else 
                                    return false;
                                return true; // read the string from Registry
                            case RegistryValueKind.DWord:
                                // A DWORD counts as true only when it equals 1; 2 reads as false.
                                data = (int)key.GetValue(value, "") == 1; 
                                return true;
                            default:
                                return false; // unexpected value type in Registry
                        }
                    }
                }
            } 
            catch (Exception) {}
            return false;
        }
        static bool GetStringFromIni(string value, ref string data) 
        {
            try 
            {
                IniFile ini = new IniFile(System.Windows.Forms.Application.ExecutablePath + ".ini", IniFile.Permissions.eRead);
                string data2 = ini.ReadString("LogFile", value);
                // An empty ini value counts as absent, so it never overrides the caller's default.
                if (data2.Length != 0) 
                {
                    data = data2;
                    return true;
                            }
            } 
            catch (Exception) {}
            return false;
        }
        static bool GetDwordFromIni(string value, ref int data) 
        {
            try 
            {
                IniFile ini = new IniFile(System.Windows.Forms.Application.ExecutablePath + ".ini", IniFile.Permissions.eRead);
                int? data2;
                if ((data2 = ini.ReadInt("LogFile", value)) != null) 
                {
                    data = (int)data2;
                    return true;
                }
            } 
            catch (Exception) {}
            return false;
        }
        static bool GetBoolFromIni(string value, ref bool data) 
        {
            try 
            {
                IniFile ini = new IniFile(System.Windows.Forms.Application.ExecutablePath + ".ini", IniFile.Permissions.eRead);
                bool? data2;
                if ((data2 = ini.ReadBool("LogFile", value)) != null) 
                {
                    data = (bool)data2;
                    return true;
                }
                else 
                {
                    // The fallbacks are tried in order: native bool, then integer (true only if
                    // 1), then the same true/yes/1 and false/no/0 words as the registry.
                    int data3 = 0;
                    if (GetDwordFromIni(value, ref data3)) 
                    {
                        data = data3 == 1;
                        return true;
                    }
                    else 
                    {
                        string data4 = "";
                        if (GetStringFromIni(value, ref data4)) 
                        {
                            switch (data4.ToLower()) 
                            {
                                case "true": data = true; return true;
                                case "false": data = false; return true;
                                case "yes": data = true; return true;
                                case "no": data = false; return true;
                                case "1": data = true; return true;
                                case "0": data = false; return true;
                                default: break;
                            }
                        }
                    }
                }
            } 
            catch (Exception) {}
            return false;
        }
        public static void Test() 
        {
            LogFile log = new LogFile(GetLogPath(), Clobber(), GetLogLevel());
            log.LogFatal("myfile.cs", "mymethod", "This is my simulation of logging a fatal error.");
            log.LogError("myfile.cs", "mymethod", "This is my simulation of logging an error.");
            log.LogWarning("myfile.cs", "mymethod", "This is my simulation of logging a warning.");
            log.LogInfo("myfile.cs", "mymethod", "This is my simulation of logging an information statement.");
            log.LogDebug("myfile.cs", "mymethod", "This is my simulation of logging a debug statement");
        }
    }
}
