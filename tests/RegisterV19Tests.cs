using System;
using System.IO;
using System.Linq;
using AccountingInstallCompanies;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class RegisterV19Tests
    {
        /// <summary>
        /// A static constructor sets the path before any test in this class touches the registry.
        /// </summary>
        static RegisterV19Tests()
        {
            // Mono keeps HKEY_LOCAL_MACHINE in this folder, not in the machine's own.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        }

        private static RegistryKey Register(string style, string autoCode = "AB12", string pinCode = "4321", string root = "RegInfo")
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, $@"<{root}><BaseNumber>123</BaseNumber><RegisteredName>Acme</RegisteredName><CustomerNumber/><PinCode>{pinCode}</PinCode>
                <AutoCode>{autoCode}</AutoCode><ServerName>SRV</ServerName><RegistrationPath>\\fs\data</RegistrationPath></{root}>");
            // Every case starts from an empty key; false means no error when it is absent. All
            // tests share this key, so parallel runs are turned off.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Softline", false);
            new HelperClass().RegisterV19(file, @"C:\data", style);
            // Null when RegisterV19 wrote nothing, hence the null check in the second theory.
            return Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Softline");
        }

        [Theory]
        [InlineData("Pastel Partner", "Pastel Partner V19", "Pastel Xpress V19")]
        [InlineData("Pastel XPRESS", "Pastel Xpress V19", "Pastel Partner V19")]
        public void WritesTheProductKeyOfTheStyle(string style, string productKey, string otherKey)
        {
            RegistryKey softline = Register(style);
            RegistryKey product = softline.OpenSubKey(productKey);
            InstallerHelper.HelperClass installer = new InstallerHelper.HelperClass();
            string baseNumber = "123", name = "Acme";
            // Only the product key of the given style may exist.
            Assert.Null(softline.OpenSubKey(otherKey));
            // Expected values are computed with PEnCode from the plain input, so the test does not
            // fix the encoded strings.
            Assert.Equal(new[] { "False", "False", installer.PEnCode(ref baseNumber), installer.PEnCode(ref name), "SRV" },
                new[] { "60Day", "90Day", "BaseNumber", "Company", "DefaultServer" }.Select(v => product.GetValue(v)));
            RegistryKey server = product.OpenSubKey("SRV");
            Assert.Equal(new[] { "SRV", @"\\fs\data" }, new[] { "SERVER", "UNC" }.Select(v => server.GetValue(v)));
        }

        /// <summary>
        /// An empty AutoCode still writes; a non-numeric PinCode or a root other than RegInfo
        /// writes nothing.
        /// </summary>
        [Theory]
        [InlineData("", "4321", "RegInfo", true)]
        [InlineData("AB12", "12x", "RegInfo", false)]
        [InlineData("AB12", "4321", "Settings", false)]
        public void WritesOnlyFromAUsableRegInfo(string autoCode, string pinCode, string root, bool written)
        {
            RegistryKey softline = Register("Pastel Partner", autoCode, pinCode, root);
            Assert.Equal(written, softline?.OpenSubKey("Pastel Partner V19") != null);
        }
    }
}
