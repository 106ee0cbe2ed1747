/*
 * User details for callers: identity key, names, payer UTIN, phone and an activation flag.
 */
namespace Application.Models.UserDto;

public class ApplicationUserDto
{
    public string Id { get; set; }
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string PayerUtin { get; set; }
    public string PhoneNumber { get; set; }
    public bool IsAccountActivated { get; set; }
}
