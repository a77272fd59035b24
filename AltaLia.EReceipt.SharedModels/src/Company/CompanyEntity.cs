namespace AltaLia.EReceipt.SharedModels.Company;

/// <summary>
/// A company as stored in the main database (table of companies) and shown in the UI.
/// </summary>
public class CompanyEntity
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string EDRPOU { get; set; }

    /// <summary>
    /// Path of the company's licence file.
    /// </summary>
    public string CompanyLicensePath { get; set; }
}
