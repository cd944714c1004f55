using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace AccountingInstallCompanies
{
    /// <summary>
    /// Lists the companies of the file, each with a tick box. OK writes the choice back into the
    /// file; Cancel or closing the window leaves it as it was.
    /// </summary>
    public class CompaniesForm : Form, ICompaniesForm
    {
        private readonly string xmlFile;
        private readonly XDocument companies;
        private readonly CheckedListBox companyList = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
        private readonly Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };

        public CompaniesForm(string xmlFile)
        {
            this.xmlFile = xmlFile;
            companies = HelperClass.LoadXml(xmlFile);
            foreach (XElement company in companies.Root.Elements("Company"))
            {
                // A company without a Name attribute throws here; a missing Selected attribute
                // casts to null and shows unticked.
                companyList.Items.Add(company.Attribute("Name").Value, (string)company.Attribute("Selected") == "True");
            }

            // OK stays disabled while nothing is ticked.
            okButton.Enabled = companyList.CheckedItems.Count > 0;
            companyList.ItemCheck += (sender, e) =>
                okButton.Enabled = companyList.CheckedItems.Count + (e.NewValue == CheckState.Checked ? 1 : -1) > 0;
            okButton.Click += OkButton_Click;

            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 35 };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(okButton);
            Controls.Add(companyList);
            Controls.Add(buttons);
            Text = "Select Companies";
            AcceptButton = okButton;
            CancelButton = cancelButton;
            StartPosition = FormStartPosition.CenterScreen;
        }

        public void ShowForm()
        {
            ShowDialog();
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            XElement[] companyElements = companies.Root.Elements("Company").ToArray();
            for (int i = 0; i < companyElements.Length; i++)
            {
                // Item i matches element i only because the constructor added items in document
                // order; sorting or filtering the list would write ticks to the wrong companies.
                companyElements[i].SetAttributeValue("Selected", companyList.GetItemChecked(i) ? "True" : "False");
            }
            // Only OK reaches this save; Cancel and closing never write, so the file keeps its
            // previous choice.
            companies.Save(xmlFile);
        }
    }
}
