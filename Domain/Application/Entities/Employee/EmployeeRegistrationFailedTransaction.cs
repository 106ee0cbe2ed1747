/*
 * Stores the employee details as submitted, the nullable Returned counterparts with a returned
 * UTIN, and a status message and code. Its long Id is stored in the
 * EmployeeRegistrationFailedTransactionId column.
 */
using SharedKernel;


namespace Domain.Application.Entities.Employee;

public class EmployeeRegistrationFailedTransaction:Entity<long>
{
     /// <summary>
     /// A separate int value, not the key; the key is the long Id.
     /// </summary>
     public int FailedTransactionId { get; set; }
    public string? TaxAgentReferenceNumber { get; set; }
    public string CourtesyTitle { get; set; }
    public string Surname { get; set; }
    public string FirstName { get; set; }
    public string OtherName { get; set; }
    public string PhoneNumber { get; set; }
    public string StaffEmail { get; set; }  
    public string? ReturnedSurname { get; set; }
     public string? ReturnedFirstName { get; set; }
    public string? ReturnedOtherName { get; set; }
    public string? ReturnedPhoneNumber { get; set; }
    public string? ReturnedStaffEmail { get; set; }  
    public string? ReturnedUtin { get; set; }  
   public string? StatusMessage { get; set; }
    public int? StatusCode { get; set; }
}
