using System;
using System.Linq;
using InstallerHelper;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace AccountingInstallCompanies
{
    public class HelperClass
    {
        
        /// <summary>
        /// Returns 0 when the company dialog closes with OK and -1 for any other result, so the
        /// caller only needs an integer status.
        /// </summary>
        public int ShowSelectCompany(string xmlFile)
        {
            DialogResult dlgResult;
            using (CompaniesForm selCompany = new CompaniesForm(xmlFile))
                dlgResult = selCompany.ShowDialog();
            if(dlgResult == DialogResult.OK)
                return 0;
            else
                return -1;
            
        }

        /// <summary>
        /// Same 0 / -1 contract as ShowSelectCompany, here for the file-copy dialog.
        /// </summary>
        public int ShowCopyFiles(string xmlFile)
        {
            using (CopyForm copyForm = new CopyForm(xmlFile))
            {
                if (copyForm.ShowDialog() == DialogResult.OK)
                    return 0;
                else
                    return -1;
            }

        }

        /// <summary>
        /// Reads the registration settings under the given root element. Any failure, such as a
        /// missing file, a missing root or a missing child element, yields null instead of an
        /// exception.
        /// </summary>
        private PastelRegInfo GetRegValuesFromXML(string XmlFile, string root = "RegInfo")
        {
            try
            {
                XElement xml = LoadXml(XmlFile).Element(root);
                return new PastelRegInfo
                {
                    BaseNumber = xml.Element("BaseNumber").Value,
                    RegisteredName = xml.Element("RegisteredName").Value,
                    CustomerNumber = xml.Element("CustomerNumber").Value,
                    PinCode = xml.Element("PinCode").Value,
                    AutoCode = xml.Element("AutoCode").Value,
                    ServerName = xml.Element("ServerName").Value,
                    RegistrationPath = xml.Element("RegistrationPath").Value

                };
            }
            catch (Exception)
            {
                return null;
            }           
        }

        /// <summary>
        /// Loads an XML file of this library: its settings or its company list.
        /// </summary>
        internal static XDocument LoadXml(string XmlFile)
        {
            // DTDs are rejected and no external resolver is set, so the file cannot
            // pull in outside entities while it loads.
            XmlReaderSettings settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null
            };
            using (XmlReader reader = XmlReader.Create(XmlFile, settings))
            {
                return XDocument.Load(reader);
            }
        }

        /// <summary>
        /// Registers version 19 and then writes the registry entries. All exceptions are swallowed,
        /// so the caller gets no signal that a step failed.
        /// </summary>
        public void RegisterV19(string XmlFile, string DataPath, string PastelStyle)
        {
            try
            {
                
                PastelRegInfo regInfo = GetRegValuesFromXML(XmlFile);
                InstallerHelper.HelperClass PsInstaller = new InstallerHelper.HelperClass();
                short pastelStyle = 950; // 950 = Pastel Partner; 951 = Xpress Style
                // The match is case-sensitive: "Xpress" keeps code 950 and only "XPRESS" switches
                // to 951.
                if (PastelStyle.Contains("XPRESS"))
                {
                    pastelStyle = 951;
                }

                // Registration runs only when the auto code, base number and data path are all
                // present. The registry values below are written either way.
                if (!string.IsNullOrEmpty(regInfo.AutoCode)
                && !string.IsNullOrEmpty(regInfo.BaseNumber)
                && !string.IsNullOrEmpty(DataPath))
                {
                    // The component takes every argument by ref, so each value is copied into a
                    // local first and the regInfo fields stay as read.
                    string dataPath = DataPath;
                    string registeredName = regInfo.RegisteredName;
                    // A non-numeric or overflowing pin code throws here, and the catch below then
                    // skips the registry update too.
                    int pinCode = Convert.ToInt32(regInfo.PinCode);
                    string baseNumber = regInfo.BaseNumber;
                    string autoCode = regInfo.AutoCode;
                    string serverName = regInfo.ServerName;
                    string regPath = regInfo.RegistrationPath;
                    short pastelStyleCode = pastelStyle;
                    string customerNumber = regInfo.CustomerNumber;
                    string SecretKey = "SECRET_KEY_PLACEHOLDER";
                    string SecretKeyX = "SECRET_KEY_X_PLACEHOLDER";
                    PsInstaller.RegNewVersion(ref dataPath, ref registeredName, ref pinCode, 
                        ref baseNumber, ref autoCode, ref serverName, ref regPath,
                        ref pastelStyleCode, ref customerNumber, ref SecretKey, ref SecretKeyX);
                }
                string pastelStyleName = "Pastel Partner V19";
                if (pastelStyle == 951)
                {
                    pastelStyleName = "Pastel Xpress V19";
                }
                UpdateRegistryValues(pastelStyleName, regInfo);
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Writes the product key, then a per-server subkey. The name and base number are stored
        /// only after passing through PEnCode.
        /// </summary>
        private void UpdateRegistryValues(string PastelKey, PastelRegInfo regInfo)
        {
            try
            {
                InstallerHelper.HelperClass helper = new InstallerHelper.HelperClass();
                string tempString = regInfo.RegisteredName;
                string RegisteredName = helper.PEnCode(ref tempString);
                tempString = regInfo.BaseNumber;
                string BaseNumber = helper.PEnCode(ref tempString);

                Microsoft.Win32.RegistryKey productKey =
                Microsoft.Win32.Registry.LocalMachine.CreateSubKey(string.Format(@"SOFTWARE\Softline\{0}",
                    PastelKey));

                if (productKey != null)
                {
                    productKey.SetValue("60Day", "False");
                    productKey.SetValue("90Day", "False");
                    productKey.SetValue("BaseNumber", BaseNumber);
                    productKey.SetValue("Company", RegisteredName);
                    productKey.SetValue("DefaultServer", regInfo.ServerName);
                    productKey.Close();

                    // A drive-based path such as "G:\Data" has its "G:" prefix replaced by the
                    // mapped share's provider path. A path already starting with two backslashes
                    // is kept as is.
                    if (!regInfo.RegistrationPath.StartsWith(@"\\"))
                    {
                        string driveLetter = regInfo.RegistrationPath.Substring(0, 2);
                        string uncPath = ConvertToUNC(driveLetter);
                        regInfo.RegistrationPath = regInfo.RegistrationPath.Replace(driveLetter, uncPath);
                    }

                    // The server subkey sits under the product key, so it is created after that
                    // key has been written and closed.
                    Microsoft.Win32.RegistryKey serverKey =
                        Microsoft.Win32.Registry.LocalMachine.CreateSubKey(string.Format(@"SOFTWARE\Softline\{0}\{1}", 
                        PastelKey, regInfo.ServerName));
                    serverKey.SetValue("SERVER", regInfo.ServerName);
                    serverKey.SetValue("UNC", regInfo.RegistrationPath);
                    serverKey.Close();
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Maps a drive prefix such as "G:" to its network provider through WMI. An unmapped drive
        /// or a failed query returns the input unchanged.
        /// </summary>
        private string ConvertToUNC(string localPath)
        {
            try
            {
                using (var searcher = new System.Management.ManagementObjectSearcher("root\\CIMV2",
                "SELECT * FROM Win32_MappedLogicalDisk"))
                using (var disks = searcher.Get())
                foreach (System.Management.ManagementObject queryObj in disks)
                {
                    using (queryObj)
                    if (queryObj["DeviceID"].ToString().StartsWith(localPath))
                    {
                        return queryObj["ProviderName"].ToString();
                    }
                }
                return localPath;
                
            }
            catch (Exception)
            {
                return localPath;
            }
        }
    }



    public class PastelRegInfo
    {
        public string BaseNumber { get; set; }
        public string RegisteredName { get; set; }
        public string ServerName { get; set; }
        public string RegistrationPath { get; set; }
        public string CustomerNumber { get; set; }
        public string PinCode { get; set; }
        public string AutoCode { get; set; }
    }

}
