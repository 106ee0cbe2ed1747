/*
 * Plain application record. The required modifier makes every object initializer set ApplicationNo
 * and PeriodID, while the other properties may stay at their defaults.
 */
namespace Domain.Application.Entities.DATccApplications;
public sealed class DATccApplication
{
    public int Id { get; set; }
    public string PayerReferenceNo { get; set; }
    public required string ApplicationNo { get; set; }
    public bool IsApproved { get; set; }
    public DateTime? ApplicationDate { get; set; }
    public string? Comment { get; set; }
    public required int PeriodID { get; set; }
}
