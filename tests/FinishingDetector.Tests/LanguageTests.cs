/*
 * Checks how VallaLia.SetCurrentUICulture picks the thread's UI culture from a per-module language
 * setting. The setting is read either from a registry value under the current user or from a
 * user-settings config file beside the test assembly. Each test starts from the invariant culture,
 * writes one source, calls the method and checks the resulting culture or logged error. Dispose
 * removes both sources and restores the culture so that tests do not leak into each other.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using DalroTo.Common.Localization;
using Microsoft.Win32;
using Xunit;

namespace FinishingDetector.Tests
{
    public class LanguageTests : IDisposable
    {
        // The module is the calling assembly, this one.
        const string ModuleKey = @"SOFTWARE\DalroTo\FinishingDetector.Tests";
        /// <summary>
        /// Settings file named after this assembly in its base directory; the config-file test
        /// writes it and Dispose deletes it.
        /// </summary>
        static readonly string ModuleConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FinishingDetector.Tests.config");
        /// <summary>
        /// Captured before the constructor overwrites the culture, so Dispose can put the caller's
        /// culture back.
        /// </summary>
        readonly CultureInfo mBefore = Thread.CurrentThread.CurrentUICulture;

        public LanguageTests()
        {
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            // The false argument lets cleanup pass quietly when a test never created the key, and
            // File.Delete likewise does nothing for a missing file.
            Registry.CurrentUser.DeleteSubKeyTree(ModuleKey, false);
            File.Delete(ModuleConfig);
            Thread.CurrentThread.CurrentUICulture = mBefore;
        }

        static void SetModuleLanguage(string lang)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ModuleKey))
            {
                key.SetValue("Lang", lang);
            }
        }

        [Fact]
        public void LanguageComesFromTheModuleRegistryKey()
        {
            // This code is lower case, while the config-file test uses upper case; both map to a
            // full culture name, such as deu to de-DE.
            SetModuleLanguage("deu");
            VallaLia.SetCurrentUICulture(false);
            Assert.Equal("de-DE", Thread.CurrentThread.CurrentUICulture.Name);
        }

        [Fact]
        public void LanguageComesFromTheModuleConfigFile()
        {
            File.WriteAllText(ModuleConfig, @"<?xml version=""1.0""?>
<configuration>
  <configSections>
    <sectionGroup name=""userSettings"" type=""System.Configuration.UserSettingsGroup, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"">
      <section name=""Tests.Settings"" type=""System.Configuration.ClientSettingsSection, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"" />
    </sectionGroup>
  </configSections>
  <userSettings>
    <Tests.Settings>
      <setting name=""Language"" serializeAs=""String""><value>FRA</value></setting>
    </Tests.Settings>
  </userSettings>
</configuration>");
            VallaLia.SetCurrentUICulture(false);
            Assert.Equal("fr-FR", Thread.CurrentThread.CurrentUICulture.Name);
        }

        [Fact]
        public void SkipModuleConfigLeavesOutTheModuleKey()
        {
            SetModuleLanguage("DEU");
            // Passing true makes the method ignore the key written above, so the culture stays at
            // the invariant value set by the constructor.
            VallaLia.SetCurrentUICulture(true);
            Assert.Equal(CultureInfo.InvariantCulture, Thread.CurrentThread.CurrentUICulture);
        }

        [Fact]
        public void UnknownLanguageLeavesTheCultureAndLogsAnError()
        {
            // Capture starts before the call so that the error it writes lands in the returned
            // list.
            var logs = LogCapture.Start();
            SetModuleLanguage("XYZ");
            VallaLia.SetCurrentUICulture(false);
            Assert.Equal(CultureInfo.InvariantCulture, Thread.CurrentThread.CurrentUICulture);
            Assert.Contains("VallaLia.cpp|Error|VallaLia.cpp:56 Requested language 'XYZ' not supported by the system.", logs);
        }
    }
}
