/*
 * Sends a plain-text email by SMTP, using host, port and sender from configuration, or writes it
 * to a pickup folder when one is set.
 */
using System.Net.Mail;
using Application.Abstractions.Email;
using Microsoft.Extensions.Configuration;

namespace Infrastructure.Email;

public sealed class EmailService(IConfiguration configuration) : IEmailService
{
    public async Task SendEmailAsync(string to, string subject, string body)
    {
        var pickupDirectory = configuration["Email:PickupDirectory"];
        // Port falls back to 25 when Email:Port is absent.
        using var client = new SmtpClient(configuration["Email:Host"], configuration.GetValue("Email:Port", 25));
        if (!string.IsNullOrEmpty(pickupDirectory))
        {
            client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
            // CreateDirectory makes the folder if it is missing and returns it; its full path is
            // used, so a relative setting resolves against the current directory.
            client.PickupDirectoryLocation = Directory.CreateDirectory(pickupDirectory).FullName;
        }

        using var message = new MailMessage(configuration["Email:From"], to, subject, body);
        await client.SendMailAsync(message);
    }
}
