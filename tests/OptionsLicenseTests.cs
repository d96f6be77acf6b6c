/*
 * Checks Options defaults, CopyTo with Equals, SaveProperty writing one value to the registry, and
 * that License reports an unregistered copy with no usable key.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;
using ZipItModel;

namespace ZipIt.Tests
{
    public class OptionsLicenseTests
    {
        [Fact]
        public void DefaultsCopyAndEquals()
        {
            // A random name keeps these defaults from being read from or written over by earlier
            // runs.
            Options options = new Options("ZipItTests-" + Path.GetRandomFileName());

            Assert.Equal(Compression.Normal, options.Compression);
            Assert.Equal(UpdateMode.AddAndReplace, options.UpdateMode);
            Assert.Equal(FilePathStoreMethod.Relative, options.FilePathStoreMethod);
            Assert.False(options.PasswordPretected);
            Assert.Equal(string.Empty, options.Password);
            Assert.False(options.SFX);
            Assert.True(options.KeepStructure);
            Assert.False(options.RenameFiles);

            options.Compression = Compression.Store;
            options.Password = "pw";
            Options copy = new Options();
            // CopyTo carries the changed Compression and Password, so the copy compares equal;
            // changing SFX alone then breaks equality.
            options.CopyTo(copy);
            Assert.True(copy.Equals(options));

            copy.SFX = true;
            Assert.False(copy.Equals(options));
        }

        [Fact]
        public void SavePropertyWritesTheValueUnderTheKey()
        {
            string key = "ZipItTests-" + Path.GetRandomFileName();
            try
            {
                Options options = new Options { UpdateMode = UpdateMode.Synchronize };
                // The key sits under HKEY_LOCAL_MACHINE, so the test needs rights there; the enum
                // is stored as its int value.
                options.SaveProperty(key, "UpdateMode");

                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(key))
                {
                    Assert.Equal((int)UpdateMode.Synchronize, rk.GetValue("UpdateMode"));
                }
                // A property name Options does not have throws InvalidProgramException.
                Assert.Throws<System.InvalidProgramException>(() => options.SaveProperty(key, "NoSuchOption"));
            }
            finally
            {
                // Passing false means no exception when the key was never created.
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public void TheCopyIsUnregistered()
        {
            // LoadLicense runs first so the checks below read the loaded state; with no license
            // DaysLeft is 0, the name is empty and a made-up key does not register.
            License.Instance.LoadLicense();

            Assert.False(License.Instance.IsRegistered);
            Assert.False(License.Instance.IsValid);
            Assert.Equal(0, License.Instance.DaysLeft);
            Assert.Equal(string.Empty, License.Instance.LicensedToName);
            Assert.False(License.Instance.Register("ABCD-EFGH"));
        }
    }
}
