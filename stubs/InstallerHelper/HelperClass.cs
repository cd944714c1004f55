// Stand-in for the setup's installer component (the maker's COM component, whose interop
// assembly can't be had here): only the two members that AccountingInstallCompanies calls.
using System;
using System.Text;

namespace InstallerHelper
{
    public class HelperClass
    {
        /// <summary>
        /// Encodes the text as Base64 of its UTF-8 bytes.
        /// </summary>
        public string PEnCode(ref string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// The licence registration, checked against the maker's keys: this stand-in always
        /// refuses, registers nothing and writes nothing.
        /// </summary>
        public bool RegNewVersion(ref string dataPath, ref string registeredName, ref int pinCode,
            ref string baseNumber, ref string autoCode, ref string serverName, ref string regPath,
            ref short pastelStyle, ref string customerNumber, ref string secretKey, ref string secretKeyX)
        {
            return false;
        }
    }
}
