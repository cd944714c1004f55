using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using AccountingInstallCompanies;
using Xunit;

namespace Tests
{
    public class DialogTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own empty temp folder.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        private string Companies(string first, string second)
        {
            string file = Path.Combine(dir, "companies.xml");
            File.WriteAllText(file, $@"<Companies Source=""{dir}/data"" Destination=""{dir}/out"">
                <Company Name=""Acme"" Folder=""ACME"" Selected=""{first}"" /><Company Name=""Bay"" Folder=""BAY"" Selected=""{second}"" /></Companies>");
            return file;
        }

        // Drives the open dialog from a timer until drive says it is done; one still open after
        // ten seconds is closed, so a broken dialog fails the test instead of hanging it.
        private static int ShowAndDrive(Func<int> show, Func<Form, bool> drive)
        {
            int ticks = 0;
            using (Timer timer = new Timer { Interval = 100, Enabled = true })
            {
                timer.Tick += (sender, e) =>
                {
                    // show() blocks in ShowDialog, whose message loop keeps this timer ticking;
                    // the first visible form is the dialog.
                    Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
                    if (form != null && drive(form))
                        timer.Stop();
                    else if (++ticks > 100)
                        form?.Close();
                };
                return show();
            }
        }

        [Fact]
        public void SelectCompanyOkWritesTheTickedCompany()
        {
            string file = Companies("False", "False");
            bool okEnabledWithNoneTicked = true;
            int result = ShowAndDrive(() => new HelperClass().ShowSelectCompany(file), form =>
            {
                // Read before anything is ticked, to check that OK starts disabled.
                okEnabledWithNoneTicked = ((Button)form.AcceptButton).Enabled;
                // Ticks Bay only, so the file must read False, True in document order.
                form.Controls.OfType<CheckedListBox>().First().SetItemChecked(1, true);
                form.AcceptButton.PerformClick();
                return true;
            });
            Assert.Equal(0, result);
            Assert.False(okEnabledWithNoneTicked);
            Assert.Equal(new[] { "False", "True" }, XDocument.Load(file).Root.Elements().Select(c => (string)c.Attribute("Selected")));
        }

        [Fact]
        public void SelectCompanyCancelLeavesTheFile()
        {
            string file = Companies("False", "True");
            string before = File.ReadAllText(file);
            int result = ShowAndDrive(() => new HelperClass().ShowSelectCompany(file), form =>
            {
                // A changed tick followed by Cancel must leave the file byte for byte as it was.
                form.Controls.OfType<CheckedListBox>().First().SetItemChecked(0, true);
                form.CancelButton.PerformClick();
                return true;
            });
            Assert.Equal(-1, result);
            Assert.Equal(before, File.ReadAllText(file));
        }

        [Fact]
        public void CopyFilesCopiesTheSelectedCompany()
        {
            foreach (string path in new[] { "ACME/A.DAT", "ACME/Ledgers/GL.DAT", "BAY/B.DAT" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, "data", path)));
                File.WriteAllText(Path.Combine(dir, "data", path), path);
            }
            string file = Companies("True", "False");
            // drive never finishes, so the dialog has to close itself; one closed by the timeout
            // would return -1 and fail.
            Assert.Equal(0, ShowAndDrive(() => new HelperClass().ShowCopyFiles(file), form => false));
            Assert.Equal("ACME/Ledgers/GL.DAT", File.ReadAllText(Path.Combine(dir, "out/ACME/Ledgers/GL.DAT")));
            Assert.True(File.Exists(Path.Combine(dir, "out/ACME/A.DAT")));
            // BAY is unselected, so its folder must never be created.
            Assert.False(Directory.Exists(Path.Combine(dir, "out/BAY")));
        }

        [Fact]
        public void CopyFilesShowsAMissingSourceFolder()
        {
            // No data folder exists, so reading ACME's source folder fails.
            string file = Companies("True", "False");
            string shown = null;
            int result = ShowAndDrive(() => new HelperClass().ShowCopyFiles(file), form =>
            {
                shown = form.Controls.OfType<Label>().First().Text;
                // The label starts empty; wait for the failure text, which names the ACME path,
                // before cancelling.
                if (shown.Contains("ACME"))
                    form.CancelButton.PerformClick();
                return shown.Contains("ACME");
            });
            Assert.Equal(-1, result);
            Assert.StartsWith("Copy failed", shown);
        }
    }
}
