/*
 * Records from an external taxpayer registry: taxpayers, addresses, phone numbers and local
 * government areas, linked by taxpayer reference number and LgaId.
 */
namespace Domain.External.Entities;

public class Taxpayer
{
    public string TaxPayerReferenceNumber { get; set; }
    public string TaxPayerName { get; set; }
    public string Email { get; set; }
    public int TaxPayerTypeId { get; set; }
    public DateTime DateRegistered { get; set; }
}

public class Address
{
    public int AddressID { get; set; }
    public string TaxPayerReferenceNumber { get; set; }
    public string Street { get; set; }
    public string City { get; set; }
    /// <summary>
    /// Nullable, so an address can have no area.
    /// </summary>
    public int? LgaId { get; set; }
}

public class Telephone
{
    public string TaxPayerReferenceNumber { get; set; }
    public string PhoneNumber { get; set; }
}

public class Lga
{
    public int LgaId { get; set; }
    public string LgaName { get; set; }
}
