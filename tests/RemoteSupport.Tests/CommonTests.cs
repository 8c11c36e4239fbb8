using RemoteSupportCommon;
using RemoteSupportCommon.Messages;
using RemoteSupportCommon.Model;
using RemoteSupportCommon.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace RemoteSupport.Tests
{
    public class CommonTests
    {
        [Fact]
        public void LangFallsBackToEnglishThenToTheNameInCapitals()
        {
            Assert.Contains("en", Lang.AvailableLangs.Keys);
            Assert.Contains("fr", Lang.AvailableLangs.Keys);
            Lang.Current = "fr";
            try
            {
                Assert.Equal("Le dernier partageur a quitte la salle.", Lang.Translate("V1", "TheLastSharerHasLeftTheRoom"));
                Assert.Equal("License is invalid.", Lang.Translate("V1", "LicenseIsInvalid"));
                Assert.Equal("NOSUCHTEXT", Lang.Translate("V3", "NoSuchText"));
            }
            finally
            {
                Lang.Current = "en";
            }
        }

        [Fact]
        public void CurrentLangIsTheSettingElseTheUserCultureElseEnglish()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                Lang.Current = "en";
                Assert.Equal("en", Lang.Current);
                Lang.Current = "";
                Assert.Equal("fr", Lang.Current);
                Lang.Current = "xx";
                Assert.Equal("fr", Lang.Current);
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal("en", Lang.Current);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Lang.Current = "en";
            }
        }

        [Fact]
        public void SettingsAreSavedAndReadBackByAFreshReload()
        {
            string machineId = Guid.NewGuid().ToString();
            GlobalSettings.MachineId = machineId;
            GlobalSettings.VideoQuality = VideoQualityMessage.VideoQuality.Low;
            GlobalSettings.Unattended.Enable = true;
            GlobalSettings.Unattended.Password = "s3cret!";

            byte[] bytes = File.ReadAllBytes(GlobalSettings.FilePath);
            Assert.Equal(new byte[] { 0xFF, 0xFE }, new[] { bytes[0], bytes[1] });
            string file = Encoding.Unicode.GetString(bytes);
            Assert.Contains(machineId, file);
            Assert.DoesNotContain("s3cret!", file);

            GlobalSettings.Reload();
            Assert.Equal(machineId, GlobalSettings.MachineId);
            Assert.Equal(VideoQualityMessage.VideoQuality.Low, GlobalSettings.VideoQuality);
            Assert.True(GlobalSettings.Unattended.Enable);
            Assert.Equal("s3cret!", GlobalSettings.Unattended.Password);
            GlobalSettings.VideoQuality = VideoQualityMessage.VideoQuality.Automatic;
        }

        [Fact]
        public void AFileWithSomeKeysIsMergedOverTheDefaults()
        {
            File.WriteAllText(GlobalSettings.FilePath, "[Global]\r\nLang = fr\r\n", Encoding.Unicode);
            GlobalSettings.Reload();
            Assert.Equal("fr", GlobalSettings.Lang);
            Assert.True(GlobalSettings.AutoUpdate);
            Assert.True(GlobalSettings.Unattended.StopService);
            Assert.Equal(VideoQualityMessage.VideoQuality.Automatic, GlobalSettings.VideoQuality);
            Lang.Current = "en";
        }

        [Fact]
        public void UnattendedPasswordCheck()
        {
            GlobalSettings.MachineId = Guid.NewGuid().ToString();
            GlobalSettings.Unattended.Password = "right one";
            Assert.True(GlobalSettings.Unattended.ValidatePassword("right one"));
            Assert.False(GlobalSettings.Unattended.ValidatePassword("wrong one"));
            Assert.False(GlobalSettings.Unattended.ValidatePassword(""));
            GlobalSettings.Unattended.Password = "";
            Assert.False(GlobalSettings.Unattended.ValidatePassword("right one"));
        }

        [Fact]
        public void CurrentVersionIsReadFromTheVersionFileElseZero()
        {
            File.WriteAllText("RemoteSupport-version.txt", "3.1.4.1");
            Assert.Equal("3.1.4.1", Product.CurrentVersion);
            File.Delete("RemoteSupport-version.txt");
            Assert.Equal("0.0.0.0", Product.CurrentVersion);
        }

        [Fact]
        public void MaxKeyLengthIsTheLongestKeysLength()
        {
            var section = new SharerInfoSection
            {
                Name = "System",
                SharerInfoSectionParam = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("CPU", "x86_64"),
                    new KeyValuePair<string, string>("Operating system", "Linux"),
                    new KeyValuePair<string, string>("Memory", "8 GB"),
                },
            };
            Assert.Equal(16, section.GetMaxKeyLength());
        }
    }
}
