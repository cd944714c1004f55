using System;
using AccountingInstallCompanies;

namespace Example
{
    /// <summary>
    /// Does the setup program's part: Example.exe companies.xml reginfo.xml dataPath style
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
            HelperClass helper = new HelperClass();
            int result = helper.ShowSelectCompany(args[0]);
            Console.WriteLine("ShowSelectCompany: " + result);
            // Any nonzero result, such as -1 from Cancel, ends the run before files are copied or
            // the registry is written.
            if (result != 0)
                return;
            result = helper.ShowCopyFiles(args[0]);
            Console.WriteLine("ShowCopyFiles: " + result);
            if (result != 0)
                return;
            helper.RegisterV19(args[1], args[2], args[3]);
            Console.WriteLine("RegisterV19: done");
        }
    }
}
