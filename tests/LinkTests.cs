using System;
using SuperMap.RealEstate.Launcher;
using Xunit;

namespace Tests
{
    public class LinkTests
    {
        [Fact]
        public void AnAppRunsLinkGivesItsDecryptedParts()
        {
            var info = new LauncherInfo("smre://AppRuns/" + "http://127.0.0.1:8080".ToEncrypt() + "/" + "Demo".ToEncrypt() + "/"
                + "-a 1".ToEncrypt() + "/" + "张三|passport|module|proinst|nowact".ToEncrypt());

            Assert.Equal("AppRuns", info.Type);
            Assert.Equal("http://127.0.0.1:8080", info.HostUrl);
            Assert.Equal("Demo", info.AppName);
            Assert.Equal("-a 1", info.Arguments);
            Assert.Equal(new[] { "张三", "passport", "module", "proinst", "nowact" },
                new[] { info.UserName, info.PassportGuid, info.Module_ID, info.ProInst_ID, info.NowActInst_ID });
            // GroupName stays null for an AppRuns link.
            Assert.Null(info.GroupName);
        }

        [Fact]
        public void AnInstallLinkGivesItsGroup()
        {
            // The empty application and arguments segments leave slashes next to each other. An
            // empty segment decrypts to an empty string, while user fields that are never given
            // stay null.
            var info = new LauncherInfo("smre://Install/" + "http://127.0.0.1:8080".ToEncrypt() + "///" + "Office".ToEncrypt());

            Assert.Equal("Office", info.GroupName);
            Assert.Equal("", info.AppName);
            Assert.Null(info.UserName);
        }

        [Fact]
        public void AValueThatIsNoLinkIsRefusedAndAnEmptyOneSetsError()
        {
            Assert.Equal("必须以smre://开头！", Assert.Throws<Exception>(() => new LauncherInfo("http://AppRuns/")).Message);
            Assert.NotNull(new LauncherInfo("").Error);
        }

        [Fact]
        public void TheCipherGivesBackWhatItEncrypted()
        {
            string cipher = "星河 Launcher 4.0".ToEncrypt();

            // The cipher text is upper-case hex in blocks of sixteen digits, so any input comes
            // out as whole eight-byte blocks.
            Assert.Matches("^([0-9A-F]{16})+$", cipher);
            Assert.Equal("星河 Launcher 4.0", cipher.ToDecrypt());
            // A well-formed hex block that does not decrypt and text that is not hex at all both
            // end in the same message.
            Assert.Equal("要解密的字符串，不是一个合法的加密字符串！", Assert.Throws<Exception>(() => "0123456789ABCDEF".ToDecrypt()).Message);
            Assert.Equal("要解密的字符串，不是一个合法的加密字符串！", Assert.Throws<Exception>(() => "not hex!".ToDecrypt()).Message);
        }
    }
}
