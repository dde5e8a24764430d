/*
 * Reads a language code for the calling module and makes it the current thread's UI culture.
 * SetCurrentUICulture passes the caller's assembly path to GetLangConfig. That method checks
 * registry values first, then the module's .config files through GetLangFromConfigFile, and
 * returns the first non-empty value. The code is matched against the three-letter Windows language
 * names of the specific cultures known to the system. If nothing is configured or nothing matches,
 * the thread's culture is left unchanged.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

using System.Configuration;
using System.Collections;
using System.Globalization;
using System.Threading;
using System.Reflection;

using DalroTo.Common.Logging;

namespace DalroTo.Common.Localization
{
    public class VallaLia
    {
        // Constants
        protected static string DalroToKeyName = "SOFTWARE\\DalroTo";
        protected static string DalroToLangValName = "Lang";
        protected static string ConfigFileExtension = ".config";
        protected static string ConfigNameLanguage = "Language";

        public static void SetCurrentUICulture(bool skipModuleConfig)
        {
            // GetCallingAssembly names the assembly of the method that called SetCurrentUICulture,
            // so that assembly's location decides which module settings apply.
            string strConfigLang = GetLangConfig(skipModuleConfig, Assembly.GetCallingAssembly().Location);
            if (String.IsNullOrEmpty(strConfigLang))
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "VallaLia.cpp", 41, "No language configured -> fall back to default.");
                return;
            }

            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "VallaLia.cpp", 45, "Language '{0}' configured.", strConfigLang);

            // Fall back if configured language is not supported by the system
            CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
            for (int j = 0; j < cultures.Length; j++)
            {
                CultureInfo culture = cultures[j];

                // Case-insensitive match, so a configured "deu" matches a culture whose
                // three-letter name is "DEU". The first matching culture in the array wins.
                if (String.Compare(culture.ThreeLetterWindowsLanguageName, strConfigLang, true) == 0)
                {
                    // Only the current thread changes. ResourceManager lookups made on this thread
                    // afterwards use this culture.
                    Thread.CurrentThread.CurrentUICulture = culture;
                    return;
                }
            }
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "VallaLia.cpp", 56, "Requested language '{0}' not supported by the system.", strConfigLang);
        }

        protected static string GetLangConfig(bool skipModuleConfig, string callingAssembly)
        {
            string strValLang = string.Empty;
            string strModuleFileExt = string.Empty;

            // find the file name of the client application      
            string strModuleFileName = callingAssembly;
            // Splits the path into folder, base name and extension. For example, C:\App\Tool.exe
            // gives a separator index of 6 and a dot index of 11, so the name is "Tool" and the
            // extension is ".exe". A path with no directory separator yields no language.
            int nFileNameIndex = strModuleFileName.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            if (nFileNameIndex < 0)
            {
                return null;
            }

            int nFileExtIndex = strModuleFileName.LastIndexOf('.');
            // A dot that comes before the last separator belongs to a folder name, so the file is
            // treated as having no extension.
            if ((nFileExtIndex < 0) || (nFileExtIndex < nFileNameIndex))
            {
                // Using the full length makes the name run to the end of the path, so C:\App\Tool
                // gives "Tool" and an empty extension.
                nFileExtIndex = strModuleFileName.Length;
            }
            else
            {
                strModuleFileExt = strModuleFileName.Substring(nFileExtIndex);
            }

            strModuleFileName = strModuleFileName.Substring(nFileNameIndex + 1, nFileExtIndex - (nFileNameIndex + 1));

            // Slot order sets priority: per-module HKCU, global HKCU, per-module HKLM, then global
            // HKLM. The module slots stay null when skipModuleConfig is set.
            RegistryKey[] keys = new RegistryKey[4];
            if (!skipModuleConfig)
            {
                keys[0] = Registry.CurrentUser.OpenSubKey(DalroToKeyName + "\\" + strModuleFileName);
                keys[2] = Registry.LocalMachine.OpenSubKey(DalroToKeyName + "\\" + strModuleFileName);
            }

            keys[1] = Registry.CurrentUser.OpenSubKey(DalroToKeyName);
            keys[3] = Registry.LocalMachine.OpenSubKey(DalroToKeyName);

            try
            {
                for (int i = 0; i < keys.Length; i++)
                {
                    // OpenSubKey gives null for a missing key, and that slot is skipped.
                    if (keys[i] == null)
                    {
                        continue;
                    }

                    strValLang = (string)keys[i].GetValue(DalroToLangValName);

                    if (!string.IsNullOrEmpty(strValLang))
                    {
                        // Returning from inside the try still runs the finally, so every opened
                        // key is closed.
                        return strValLang;
                    }
                }
            }
            finally
            {
                for (int i = 0; i < keys.Length; i++)
                {
                    if (keys[i] != null)
                    {
                        keys[i].Close();
                    }
                }
            } // finally closing the keys


            // Config files are consulted only when no registry value was found.
            if (!skipModuleConfig)
            {
                // First tries <folder>\<name>.config, for example C:\App\Tool.config for
                // C:\App\Tool.exe.
                string strModuleConfigFileName = callingAssembly.Substring(0, nFileNameIndex + 1);
                strModuleConfigFileName += strModuleFileName + ConfigFileExtension;

                strValLang = GetLangFromConfigFile(strModuleConfigFileName);
                if (!string.IsNullOrEmpty(strValLang))
                {
                    return strValLang;
                }

                // Next tries <folder>\<name><ext>.config, for example C:\App\Tool.exe.config. This
                // is skipped when the module has no extension, because the path would repeat the
                // first one.
                if (strModuleFileExt.Length > 0)
                {
                    strModuleConfigFileName = callingAssembly.Substring(0, nFileNameIndex + 1);
                    strModuleConfigFileName += strModuleFileName + strModuleFileExt + ConfigFileExtension;

                    strValLang = GetLangFromConfigFile(strModuleConfigFileName);
                    if (!string.IsNullOrEmpty(strValLang))
                    {
                        return strValLang;
                    }
                }
            }

            return null;
        }

        protected static string GetLangFromConfigFile(string configFile)
        {
            if (string.IsNullOrEmpty(configFile))
            {
                return null;
            }

            try
            {
                // Mapping the given path as an exe configuration lets a file other than the
                // running process's own config be read.
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                fileMap.ExeConfigFilename = configFile;
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

                if (config == null)
                {
                    return null;
                }

                IEnumerator sectionGroups = config.SectionGroups.GetEnumerator();
                while (sectionGroups.MoveNext())
                {
                    // Mono enumerates the group names rather than the groups.
                    ConfigurationSectionGroup sectionGroup = sectionGroups.Current as ConfigurationSectionGroup ?? config.SectionGroups[(string)sectionGroups.Current];
                    // Groups that are not declared in this file are skipped. Mono reports no group as
                    // declared, so there the settings groups are read.
                    if (!sectionGroup.IsDeclared && !(sectionGroup is UserSettingsGroup || sectionGroup is ApplicationSettingsGroup))
                    {
                        continue;
                    }

                    // Only ClientSettingsSection entries, the applicationSettings and userSettings
                    // kind, are searched; other sections are skipped.
                    IEnumerator sections = sectionGroup.Sections.GetEnumerator();
                    while (sections.MoveNext())
                    {
                        ConfigurationSection section = (ConfigurationSection)sections.Current;
                        ClientSettingsSection clientSection = section as ClientSettingsSection;
                        if (clientSection == null)
                        {
                            continue;
                        }

                        IEnumerator settingElements = clientSection.Settings.GetEnumerator();
                        while (settingElements.MoveNext())
                        {
                            SettingElement settingElement = (SettingElement)settingElements.Current;
                            // The setting name is compared case-insensitively with "Language". The
                            // first match across all groups and sections is returned.
                            if (string.Compare(settingElement.Name, ConfigNameLanguage, true) == 0)
                            {
                                // Takes the inner text of the value element, so <value>deu</value>
                                // gives "deu".
                                string strValLang = settingElement.Value.ValueXml.InnerText;
                                DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "VallaLia.cpp", 170, "Found language configuration '{0}' in configuration file '{1}'.", strValLang, configFile);
                                return strValLang;
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any failure while opening or walking the file is logged and treated as no
                // language.
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "VallaLia.cpp", 179, "Error '{0}' occurred while parsing config file '{1}'.", e.Message, configFile);
            }

            return null;
        }
    }
}
