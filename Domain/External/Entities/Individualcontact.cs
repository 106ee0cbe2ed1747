/*
 * Pairs an AddressID, its EF Core key, with a taxpayer reference number.
 */
namespace Domain.External.Entities;

public class Individualcontact
{
    public int AddressID { get; set; }

    public string TaxPayerReferenceNumber { get; set; } = string.Empty;
}
