/*
 * Sends one email to a recipient with a subject and a body.
 */
namespace Application.Abstractions.Email;

public interface IEmailService
{
    Task SendEmailAsync(string to, string subject, string body);
}
