namespace NameCardVerifier.Services;

/// <summary>One row of the glossary workbook: a company and one department/title pair.</summary>
public sealed class OrgExcelEntry
{
    public string CompanyName { get; set; } = string.Empty;
    public OrgTerm Term { get; set; } = new();
}
