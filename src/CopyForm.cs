using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace AccountingInstallCompanies
{
    /// <summary>
    /// Copies the data of each selected company from Source\Folder to Destination\Folder, showing
    /// the file being copied and the progress over all files. Closes with OK once every file is
    /// copied; a failure stays shown until the dialog is closed.
    /// </summary>
    public class CopyForm : Form
    {
        private readonly string xmlFile;
        private readonly Label fileLabel = new Label { Dock = DockStyle.Top, Height = 45 };
        private readonly ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Top };
        private readonly Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
        private readonly BackgroundWorker copyWorker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };

        public CopyForm(string xmlFile)
        {
            this.xmlFile = xmlFile;
            Controls.Add(cancelButton);
            Controls.Add(progressBar);
            Controls.Add(fileLabel);
            Text = "Copying Companies";
            Height = 150;
            CancelButton = cancelButton;
            StartPosition = FormStartPosition.CenterScreen;

            copyWorker.DoWork += CopyFiles;
            copyWorker.ProgressChanged += (sender, e) =>
            {
                progressBar.Value = e.ProgressPercentage;
                fileLabel.Text = "Copying " + e.UserState;
            };
            copyWorker.RunWorkerCompleted += CopyCompleted;
            Shown += (sender, e) => copyWorker.RunWorkerAsync();
            // Cancel or closing only asks the worker to stop; the file being copied finishes
            // first.
            FormClosing += (sender, e) => copyWorker.CancelAsync();
        }

        private void CopyFiles(object sender, DoWorkEventArgs e)
        {
            XElement root = HelperClass.LoadXml(xmlFile).Root;
            // ToList gathers every file first so the progress total is known. A missing source
            // folder makes GetFiles throw here, and the error reaches CopyCompleted as e.Error.
            var files = (from company in root.Elements("Company")
                         where (string)company.Attribute("Selected") == "True"
                         let source = Path.Combine((string)root.Attribute("Source"), (string)company.Attribute("Folder"))
                         let destination = Path.Combine((string)root.Attribute("Destination"), (string)company.Attribute("Folder"))
                         from file in Directory.GetFiles(source, "*", SearchOption.AllDirectories)
                         select new { file, target = destination + file.Substring(source.Length) }).ToList();
            for (int i = 0; i < files.Count; i++)
            {
                if (copyWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                // Reported before each copy, so with 3 files the bar shows 0, 33, 66 and never
                // 100. No files means no loop and an immediate OK.
                copyWorker.ReportProgress(i * 100 / files.Count, files[i].file);
                Directory.CreateDirectory(Path.GetDirectoryName(files[i].target));
                File.Copy(files[i].file, files[i].target, true);
            }
        }

        private void CopyCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // No DialogResult is set on failure, so the message stays visible until the user
            // closes the dialog.
            if (e.Error != null)
            {
                fileLabel.Text = "Copy failed: " + e.Error.Message;
            }
            else if (!e.Cancelled)
            {
                DialogResult = DialogResult.OK;
            }
        }
    }
}
