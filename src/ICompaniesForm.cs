namespace AccountingInstallCompanies
{
    /// <summary>
    /// Contract for a company form that can show itself.
    /// </summary>
    public interface ICompaniesForm
    {
        void ShowForm();
    }
}
