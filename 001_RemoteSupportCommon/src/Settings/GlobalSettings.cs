/*
 * Keeps application settings in an INI file under a relative settings directory and exposes them
 * as typed static properties. The static constructor calls Reload, which builds the default
 * sections and keys and then merges the file over them, so keys missing from the file keep their
 * defaults. Every setter changes the in-memory data and then rewrites the whole file through Save.
 * Reload and Save both take a system-wide named mutex with a 30-second timeout, so processes
 * sharing the file do not use it at once; on timeout they only log. The unattended password is
 * stored encrypted, with MachineId passed to SecretHelper.
 */
using IniParser;
using IniParser.Exceptions;
using IniParser.Model;
using log4net;
using RemoteSupportCommon.Helpers;
using RemoteSupportCommon.Messages;
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace RemoteSupportCommon.Settings
{
    public static class GlobalSettings
    {
        /// <summary>
        /// The fixed name makes every process that opens this mutex share the same operating-system
        /// mutex.
        /// </summary>
        private const string MutexName = "307040D5-C2D3-4065-8388-5F6F8EDA226D";
        public static string DirectoryPath = "settings";
        /// <summary>
        /// FilePath is computed once from DirectoryPath's starting value, so assigning
        /// DirectoryPath later does not move FilePath. Both paths are relative and resolve against
        /// the process's current directory.
        /// </summary>
        public static string FilePath = Path.Combine(DirectoryPath, "global.ini");

        private static readonly ILog log = LogManager.GetLogger("GlobalSettings");

        /// <summary>
        /// Stays null if the first Reload times out on the mutex, and the accessors read it
        /// directly.
        /// </summary>
        private static IniData Data;
        private static FileIniDataParser parser;

        public static void Reload()
        {
            using (Mutex mutex = new Mutex(false, MutexName))
            {
                // Waits up to 30 seconds; the finally below releases only what this wait acquired.
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        if (!Directory.Exists(DirectoryPath))
                        {
                            Directory.CreateDirectory(DirectoryPath);
                        }
                        // Each Reload starts again from the defaults, which replaces the previous
                        // in-memory data before the file is read.
                        Data = GetDefaultData();
                        parser = new FileIniDataParser();
                        if (File.Exists(FilePath))
                        {
                            try
                            {
                                // Read as UTF-16 (Encoding.Unicode), the same encoding Save writes
                                // with.
                                var filedata = parser.ReadFile(FilePath, Encoding.Unicode);
                                Data.Merge(filedata);
                            }
                            catch (ParsingException e)
                            {
                                log.Error("An error occurred while parsing configuration file: " + FilePath, e);
                                throw;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors are logged and rethrown. When this runs from the static
                        // constructor, the caller sees a TypeInitializationException on first use
                        // of GlobalSettings.
                        log.Error("An error occurred while parsing configuration file: " + FilePath, e);
                        throw;
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    // On timeout nothing is loaded, and Data keeps whatever it held before.
                    log.Error("Failed to acquire exclusive access to the global.ini file");
                }
            }
        }

        static GlobalSettings()
        {
            Reload();
        }

        private static IniData GetDefaultData()
        {
            IniData data = new IniData();
            data.Sections.AddSection("Global");
            data["Global"].AddKey("Lang", "");
            data["Global"].AddKey("VideoQuality", Enum.GetName(typeof(VideoQualityMessage.VideoQuality), VideoQualityMessage.VideoQuality.Automatic));
            data["Global"].AddKey("AutoUpdate", "yes");
            data["Global"].AddKey("MachineId", "");
            data["Global"].AddKey("SignatureGuid", "");
            data["Global"].AddKey("SignatureKey", "");
            data["Global"].AddKey("LastConnections", "");
            data.Sections.AddSection("Unattended");
            data["Unattended"].AddKey("Enable", "no");
            data["Unattended"].AddKey("Password", "");
            data["Unattended"].AddKey("StopService", "yes");

            return data;
        }

        private static void Save()
        {
            using (Mutex mutex = new Mutex(false, MutexName))
            {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        // Always writes the complete in-memory data, including defaults that never
                        // came from the file.
                        parser.WriteFile(FilePath, Data, Encoding.Unicode);
                    }
                    catch (Exception e)
                    {
                        // Write errors are only logged, so setters return normally even when the
                        // file was not updated, and memory and disk then differ.
                        log.Error("An error occurred while saving global.ini file", e);
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the global.ini file");
                }
            }
        }

        private static string GetValue(string section, string keyName)
        {
            string value = string.Empty;
            // A missing section or key yields an empty string rather than an exception.
            // ExpandedMenu has no default, so it reads false this way until it is written.
            if (Data.Sections.ContainsSection(section) && Data[section].ContainsKey(keyName))
            {
                value = Data[section][keyName];
            }
            return value;
        }

        private static void SetValue(string section, string keyName, string value)
        {
            Data[section][keyName] = value;
            Save();
        }

        public static string MachineId
        {
            get { return GetValue("Global", "MachineId"); }
            set { Data["Global"]["MachineId"] = value;Save(); }
        }

        public static string SignatureKey
        {
            get { return GetValue("Global", "SignatureKey"); }
            set { Data["Global"]["SignatureKey"] = value; Save(); }
        }

        public static Guid SignatureGuid
        {
            get
            {
                Guid result;
                // An empty or non-GUID stored value yields Guid.Empty.
                if (Guid.TryParse(GetValue("Global", "SignatureGuid"), out result))
                {
                    return result;
                }
                return Guid.Empty;
            }
            set { Data["Global"]["SignatureGuid"] = value.ToString(); Save(); }
        }

        public static string Lang
        {
            get { return GetValue("Global", "Lang"); }
            set { Data["Global"]["Lang"] = value; Save(); }
        }

        public static bool AutoUpdate
        {
            // Only the exact, case-sensitive text yes counts as true; Yes or 1 reads false.
            get { return "yes".Equals(GetValue("Global", "AutoUpdate")); }
            set { Data["Global"]["AutoUpdate"] = value ? "yes" : "no"; Save(); }
        }

        public static bool ExpandedMenu
        {
            get { return "yes".Equals(GetValue("Global", "ExpandedMenu")); }
            set { Data["Global"]["ExpandedMenu"] = value ? "yes" : "no"; Save(); }
        }

        public static VideoQualityMessage.VideoQuality VideoQuality
        {
            // Reads the key directly, not through GetValue. Enum.Parse accepts a level name or a
            // number, such as 50 for Medium, and throws ArgumentException on anything else.
            get { return (VideoQualityMessage.VideoQuality)Enum.Parse(typeof(VideoQualityMessage.VideoQuality), Data["Global"]["VideoQuality"]); }
            // Stores the level's name, for example Automatic, rather than its number.
            set { Data["Global"]["VideoQuality"] = Enum.GetName(typeof(VideoQualityMessage.VideoQuality), value); Save(); }
        }

        public static string LastConnections
        {
            get { return GetValue("Global", "LastConnections"); }
            set { Data["Global"]["LastConnections"] = value; Save(); }
        }

        public static class Unattended
        {
            public static bool Enable
            {
                get { return "yes".Equals(GetValue("Unattended", "Enable")); }
                set { Data["Unattended"]["Enable"] = value ? "yes" : "no"; Save(); }
            }

            public static bool StopService
            {
                get { return "yes".Equals(GetValue("Unattended", "StopService")); }
                set { Data["Unattended"]["StopService"] = value ? "yes" : "no"; Save(); }
            }

            public static string Password
            {
                get
                {
                    string value = GetValue("Unattended", "Password");
                    // An unset password returns empty without calling the helper.
                    if (string.IsNullOrEmpty(value))
                    {
                        return string.Empty;
                    }
                    // Decrypts on every read and passes the current MachineId as SecretHelper's
                    // first argument, the same argument the setter encrypts with.
                    return SecretHelper.UnattendedPassword.DecryptString(MachineId, value);
                }
                set
                {
                    Data["Unattended"]["Password"] = SecretHelper.UnattendedPassword.EncryptString(MachineId, value);
                    Save();
                }
            }

            public static bool ValidatePassword(string password)
            {
                if (string.IsNullOrEmpty(password))
                {
                    log.Error("Cannot validate password as the provided password is empty");
                    return false;
                }
                if (string.IsNullOrEmpty(Password))
                {
                    log.Error("Cannot validate password as the unattended password is not set");
                    return false;
                }
                // string.Equals makes an ordinal, case-sensitive comparison.
                return Password.Equals(password);
            }
        }
    }
}
