/*
 * Emails a tax agent that a return was received: it finds the user whose PayerUtin matches the
 * agent UTIN and sends the message through the email service.
 */
using Application.Abstractions.Data;
using Application.Abstractions.Email;
using Domain.Application.Entities.Users;
using Microsoft.EntityFrameworkCore;

namespace Application.Scheduler;

public class ServiceScheduler(IUnitOfWork unitOfWork, IEmailService emailService)
{
    public async Task SendReturnsAcknowledgedmentAsync(string taxAgentUtin, string subject, int? taxYear, DateTime? submittedDate, string returnName)
    {
        var agent = await unitOfWork.Set<User>().FirstOrDefaultAsync(u => u.PayerUtin == taxAgentUtin);
        if (agent is null)
        {
            // With no matching user, no email is sent and nothing is raised, so the caller is not
            // told.
            return;
        }

        // A null taxYear or submittedDate leaves a blank in the text, because interpolation
        // renders null as empty.
        await emailService.SendEmailAsync(agent.Email, subject,
            $"Dear {agent.FirstName}, your {returnName} for {taxYear} submitted on {submittedDate:dd MMM yyyy} has been received.");
    }
}
