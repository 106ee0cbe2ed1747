/*
 * Integration tests that drive registration approval, disapproval and bulk employee import through
 * the HTTP API, then check the effects in the database and in the mail folder. The helpers create
 * a pending user in a given role through UserManager, read the database in a fresh scope, and
 * gather the .eml messages that mention an address. Each test first gets a signed-in client from
 * the shared factory. GUID-based emails keep tests that share one ApiFactory fixture from
 * colliding on the same accounts.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Application.Abstractions.Authentication;
using Application.Helper;
using Domain.Application.Entities.Users;
using Domain.External.Entities;
using Infrastructure.Database;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using NPOI.XSSF.UserModel;

namespace Backend.Tests;

/// <summary>
/// Tests in ApiCollection share one ApiFactory instance, and xUnit does not run tests in the same
/// collection in parallel.
/// </summary>
[Collection(nameof(ApiCollection))]
public sealed class RegistrationTests(ApiFactory factory)
{
    /// <summary>
    /// Every pending user gets this password, so an approved agent can later sign in with it as an
    /// employer.
    /// </summary>
    private const string Password = "Pending@12345";

    private async Task<User> PendingAsync(string role)
    {
        // UserManager is scoped, so it is resolved from a scope that is disposed when the method
        // returns.
        using var scope = factory.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserManager<User>>();
        var email = $"{role}-{Guid.NewGuid():N}@reg.test".ToLowerInvariant();
        var user = new User { UserName = email, Email = email, FirstName = "Ada", LastName = "Obi" };
        Assert.True((await users.CreateAsync(user, Password)).Succeeded);
        await users.AddToRoleAsync(user, role);
        return user;
    }

    /// <summary>
    /// Each call uses a new scope and ApplicationDbContext, so reads see rows the API has committed
    /// rather than entities tracked by an earlier read.
    /// </summary>
    private async Task<T> DbAsync<T>(Func<ApplicationDbContext, Task<T>> read)
    {
        using var scope = factory.Services.CreateScope();
        return await read(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>());
    }

    /// <summary>
    /// Joins the text of every .eml file in the factory's mail folder that mentions the recipient.
    /// It strips quoted-printable soft line breaks ("=" plus CRLF) so that long values such as a
    /// reference are not split. If nothing matches, it returns an empty string and the Contains
    /// assertions fail.
    /// </summary>
    private string Mail(string to) => string.Concat(Directory.GetFiles(factory.MailFolder, "*.eml")
        .Select(File.ReadAllText).Where(m => m.Contains(to))).Replace("=\r\n", "");

    private static async Task<JsonElement> JsonAsync(HttpResponseMessage response) =>
        JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    [Fact]
    public async Task Approving_an_individual_writes_the_registry_activates_and_mails()
    {
        var client = await factory.SignedInClientAsync();
        var user = await PendingAsync(Roles.Individual);

        // Individuals are approved by ContactEmail, and the "data" field of the response carries
        // the new reference number.
        var response = await client.PostAsJsonAsync("api/v1/approve-tax-payer-registration", new { ContactEmail = user.Email, ContactPhoneNo = "08039999999" });

        var reference = (await JsonAsync(response)).GetProperty("data").GetString();
        // SingleAsync on Telephone fails if the approval wrote zero rows or more than one. The
        // count joins Individualcontact rows to Address rows on AddressID, both filtered by the
        // reference, so it only counts addresses linked to this taxpayer's contact.
        var (stored, phone, contacts) = await DbAsync(async db => (await db.Users.SingleAsync(u => u.Id == user.Id),
            await db.Set<Telephone>().SingleAsync(t => t.TaxPayerReferenceNumber == reference),
            await db.Set<Individualcontact>().Where(c => c.TaxPayerReferenceNumber == reference)
                .Join(db.Set<Address>().Where(a => a.TaxPayerReferenceNumber == reference), c => c.AddressID, a => a.AddressID, (c, a) => a).CountAsync()));
        Assert.True(stored.IsAccountActivated);
        // The same reference is stored as both TaxPayerReferenceNo and PayerUtin.
        Assert.Equal((reference, reference), (stored.TaxPayerReferenceNo, stored.PayerUtin));
        Assert.Equal(("08039999999", 1), (phone.PhoneNumber, contacts));
        Assert.Contains(reference, Mail(user.Email));
        // A second approval of the same email must return 409. The missing phone shows that the
        // conflict comes from the existing approval, not from the payload.
        var again = await client.PostAsJsonAsync("api/v1/approve-tax-payer-registration", new { ContactEmail = user.Email });
        Assert.Equal(HttpStatusCode.Conflict, again.StatusCode);
    }

    [Fact]
    public async Task Disapproving_an_individual_records_and_mails_the_reason()
    {
        var client = await factory.SignedInClientAsync();
        var user = await PendingAsync(Roles.Individual);

        // A reason of a single space counts as blank and gets 400. The same user is then
        // disapproved successfully, so the rejected attempt must not block the later one.
        var blank = await client.PostAsJsonAsync("api/v1/disapprove-tax-payer-registration", new { ContactEmail = user.Email, Reason = " " });
        var response = await client.PostAsJsonAsync("api/v1/disapprove-tax-payer-registration", new { ContactEmail = user.Email, Reason = "Blurred ID card" });

        Assert.Equal((HttpStatusCode.BadRequest, HttpStatusCode.OK), (blank.StatusCode, response.StatusCode));
        var stored = await DbAsync(db => db.Users.SingleAsync(u => u.Id == user.Id));
        // The reason is stored as sent, and the account stays inactive.
        Assert.Equal(("Blurred ID card", false), (stored.DisapprovalReason, stored.IsAccountActivated));
        Assert.Contains("Blurred ID card", Mail(user.Email));
    }

    [Fact]
    public async Task Tax_agent_is_approved_or_disapproved_by_registration_id()
    {
        var client = await factory.SignedInClientAsync();
        var approved = await PendingAsync(Roles.TaxAgent);
        var refused = await PendingAsync(Roles.TaxAgent);

        // Tax agents are keyed by AdhocRegID, which carries the user's Id rather than an email.
        var approve = await client.PostAsJsonAsync("api/v1/approve-tax-agent-registration", new { AdhocRegID = approved.Id });
        var disapprove = await client.PostAsJsonAsync("api/v1/disapprove-tax-agent-registration", new { AdhocRegID = refused.Id, Reason = "No CAC certificate" });

        Assert.Equal(HttpStatusCode.OK, disapprove.StatusCode);
        var reference = (await JsonAsync(approve)).GetProperty("data").GetString();
        Assert.Equal(reference, (await DbAsync(db => db.Users.SingleAsync(u => u.Id == approved.Id))).TaxAgentReferenceNo);
        // Approving an agent also writes a Taxpayer row under the returned reference, typed as
        // TaxpayerRegistry.TaxAgentType.
        Assert.Equal(TaxpayerRegistry.TaxAgentType, (await DbAsync(db => db.Set<Taxpayer>().SingleAsync(t => t.TaxPayerReferenceNumber == reference))).TaxPayerTypeId);
        Assert.Equal("No CAC certificate", (await DbAsync(db => db.Users.SingleAsync(u => u.Id == refused.Id))).DisapprovalReason);
        Assert.Contains("No CAC certificate", Mail(refused.Email));
    }

    /// <summary>
    /// Each route gets a user of the other kind: individual routes get a tax agent, and tax-agent
    /// routes get an individual.
    /// </summary>
    [Theory]
    [InlineData("approve-tax-payer-registration", Roles.TaxAgent)]
    [InlineData("disapprove-tax-payer-registration", Roles.TaxAgent)]
    [InlineData("approve-tax-agent-registration", Roles.Individual)]
    [InlineData("disapprove-tax-agent-registration", Roles.Individual)]
    public async Task Unknown_or_other_role_registration_is_not_found(string route, string otherRole)
    {
        var client = await factory.SignedInClientAsync();
        var other = await PendingAsync(otherRole);

        // The loop tries an unknown address, the other-role user's email and that user's Id. Each
        // key goes in both ContactEmail and AdhocRegID, so whichever field a route reads receives
        // it. The non-blank Reason keeps the disapproval routes from answering 400 before the
        // lookup, which would hide the 404.
        foreach (var key in new[] { "nobody@reg.test", other.Email, other.Id })
        {
            var response = await client.PostAsJsonAsync($"api/v1/{route}", new { ContactEmail = key, AdhocRegID = key, Reason = "x" });
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        }
    }

    /// <summary>
    /// Builds a one-sheet xlsx in memory where cell (r, c) holds rows[r][c] as text, and wraps it
    /// as the multipart part "file" named staff.xlsx.
    /// </summary>
    private static MultipartFormDataContent Sheet(params string[][] rows)
    {
        var sheet = new XSSFWorkbook().CreateSheet("Sheet1");
        for (var r = 0; r < rows.Length; r++)
        {
            var row = sheet.CreateRow(r);
            for (var c = 0; c < rows[r].Length; c++)
            {
                row.CreateCell(c).SetCellValue(rows[r][c]);
            }
        }
        var stream = new MemoryStream();
        // Passing true leaves the MemoryStream open, so ToArray can still read it.
        sheet.Workbook.Write(stream, true);
        return new MultipartFormDataContent { { new ByteArrayContent(stream.ToArray()), "file", "staff.xlsx" } };
    }

    [Fact]
    public async Task Employee_upload_registers_good_rows_and_lists_failed_ones_for_the_employer()
    {
        var admin = await factory.SignedInClientAsync();
        var agent = await PendingAsync(Roles.TaxAgent);
        // Approving the agent first gives it a TaxAgentReferenceNo and lets it sign in as the
        // employer with the shared password.
        await admin.PostAsJsonAsync("api/v1/approve-tax-agent-registration", new { AdhocRegID = agent.Id });
        var employer = await factory.SignedInClientAsync(agent.Email, Password);
        var staff = $"staff-{Guid.NewGuid():N}@reg.test";

        Assert.Equal(HttpStatusCode.OK, (await employer.GetAsync("api/v1/download-employee-registration-template-name")).StatusCode);
        // Headers that do not match the template reject the whole upload with 400.
        var wrong = await employer.PostAsync("api/v1/process-imported-employee-registration", Sheet(["Title", "Surname"], ["Mr", "Eze"]));
        // This upload has one valid row, one row with a blank Surname, and one row reusing the
        // agent's own email. They are expected to register, fail with 400, and fail with 409
        // respectively.
        var response = await employer.PostAsync("api/v1/process-imported-employee-registration", Sheet(
            ["CourtesyTitle", "Surname", "FirstName", "OtherName", "PhoneNumber", "StaffEmail"],
            ["Mr", "Eze", "Chidi", "", "08031112222", staff],
            ["Mrs", "", "Ngozi", "", "", "ngozi@reg.test"],
            ["Dr", "Obi", "Ada", "", "", agent.Email]));

        Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
        var registered = await DbAsync(db => db.Users.SingleAsync(u => u.Email == staff));
        // The first element of "data" is the row that registered, and its utin equals the new
        // user's PayerUtin.
        Assert.Equal(registered.PayerUtin, (await JsonAsync(response)).GetProperty("data")[0].GetProperty("utin").GetString());
        var agentReference = (await DbAsync(db => db.Users.SingleAsync(u => u.Id == agent.Id))).TaxAgentReferenceNo;
        // Imported staff are linked to the employer through EmployerReferenceNo, set to the
        // agent's TaxAgentReferenceNo, and are activated at once.
        Assert.Equal((agentReference, true), (registered.EmployerReferenceNo, registered.IsAccountActivated));

        // requireTotalCount makes the response include totalCount, which here is the two rejected
        // rows.
        var failed = await JsonAsync(await employer.PostAsJsonAsync("api/v1/get-failed-staff-registration", new { LoadOptions = new { requireTotalCount = true } }));
        Assert.Equal(2, failed.GetProperty("totalCount").GetInt32());
        var rows = failed.GetProperty("data").EnumerateArray().Select(f => (f.GetProperty("statusCode").GetInt32(), f.GetProperty("returnedUtin").GetString()));
        // Sorting by status puts 409 first. The conflicting row returns the existing account's
        // reference, and the invalid row returns none.
        Assert.Equal([(409, agentReference), (400, null)], rows.OrderByDescending(r => r.Item1));
        // The admin's list, fetched with an empty body, must not show this employer's failed rows.
        var adminList = await (await admin.PostAsJsonAsync("api/v1/get-failed-staff-registration", new { })).Content.ReadAsStringAsync();
        Assert.DoesNotContain(agentReference, adminList);
    }
}
