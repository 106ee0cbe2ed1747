/*
 * Drives the employer data form, fiscal period and upload-check endpoints over HTTP against the
 * host built by ApiFactory. Some tests seed rows straight into ApplicationDbContext through
 * SeedAsync and then read them back through the API. Others sign in as a new employer made by
 * EmployerClientAsync. Each test draws fresh payer identifiers and transaction types from Unique,
 * so rows left by other tests in the shared collection cannot match its queries.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Domain.Application.Entities;
using Domain.Application.Entities.Users;
using Infrastructure.Database;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;

namespace Backend.Tests;

[Collection(nameof(ApiCollection))]
public sealed class DataFormAndUploadCheckTests(ApiFactory factory)
{
    [Fact]
    public async Task Submitted_data_form_is_checked_viewed_and_exported()
    {
        var (client, utin) = await EmployerClientAsync();
        // The organization name holds a comma so that the export assertion below can check that
        // the CSV field comes back quoted.
        var form = new { taxYear = 2041, organizationName = "Acme, Ltd", organizationUtin = utin, directors = new[] { "Ann Smith", "Bob Jones" } };

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("api/v1/submit-employer-data-form", form)).StatusCode);
        // Posting the same form again for the same year must be refused with Conflict rather than
        // filed twice.
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsJsonAsync("api/v1/submit-employer-data-form", form)).StatusCode);
        Assert.Equal(1, (await client.GetFromJsonAsync<JsonElement>("api/v1/check-data-form?taxYear=2041")).GetProperty("statusId").GetInt32());
        var view = await Json(await client.PostAsJsonAsync("api/v1/get-view-data-form-submitted", new { payerUtin = utin, taxYear = 2041 }));
        // Order() sorts the names so the check does not depend on the order in which the directors
        // come back.
        Assert.Equal(["Ann Smith", "Bob Jones"], view[0].GetProperty("directors").EnumerateArray().Select(d => d.GetProperty("directorName").GetString()).Order());
        var export = await client.PostAsJsonAsync("api/v1/export-data-form", new { taxYear = 2041 });
        Assert.Equal("EmployerDataForm_2041.csv", export.Content.Headers.ContentDisposition?.FileName);
        // The exported CSV line starts with the year, the quoted name and the payer identifier, in
        // that order.
        Assert.Contains($"2041,\"Acme, Ltd\",{utin},", await export.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Year_without_a_data_form_is_not_filed_viewed_or_exported()
    {
        var (client, utin) = await EmployerClientAsync();

        // A newly created payer has never filed for 1901, so the check reports -1 and both the
        // view and the export answer NotFound.
        Assert.Equal(-1, (await client.GetFromJsonAsync<JsonElement>("api/v1/check-data-form?taxYear=1901")).GetProperty("statusId").GetInt32());
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("api/v1/get-view-data-form-submitted", new { payerUtin = utin, taxYear = 1901 })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("api/v1/export-data-form", new { taxYear = 1901 })).StatusCode);
    }

    [Fact]
    public async Task Only_active_periods_of_the_transaction_type_are_listed()
    {
        // A unique transaction type keeps periods seeded by other tests out of this listing.
        var type = Unique();
        await SeedAsync(new FiscalPeriod { PeriodName = "open", TransType = type, IsActive = true },
            new FiscalPeriod { PeriodName = "closed", TransType = type, IsActive = false },
            new FiscalPeriod { PeriodName = "other", TransType = Unique(), IsActive = true });
        var client = await factory.SignedInClientAsync();

        var periods = await Json(await client.PostAsJsonAsync("api/v1/fiscal-periods/get-active-fiscal-periods", new { transType = type }));

        // The closed period of this type and the active period of another type must both be left
        // out, leaving only "open".
        Assert.Equal(["open"], periods.EnumerateArray().Select(p => p.GetProperty("periodName").GetString()));
    }

    [Theory]
    [InlineData("Annual")]
    [InlineData("Monthly")]
    [InlineData("FormAReturns")]
    [InlineData("Withholding")]
    public async Task Upload_checks_find_the_payers_filed_return_and_staged_batch(string returnType)
    {
        var utin = Unique();
        // Seeds a live return for 2041 and a deleted one for 2042, plus staged rows: two in B1 and
        // one in B2 for this payer, and one in B1 for a different payer.
        await SeedAsync(Filed(returnType, utin, 2041, false), Filed(returnType, utin, 2042, true),
            Staged(returnType, utin, "B1"), Staged(returnType, utin, "B1"), Staged(returnType, utin, "B2"), Staged(returnType, Unique(), "B1"));
        var client = await factory.SignedInClientAsync();

        // Asks the upload check whether this payer already has a live return of the type for the
        // given year and month, and returns its isAlreadyFiled flag.
        async Task<bool> IsFiled(int year, int month) => (await Json(await client.PostAsJsonAsync("api/v1/validate-upload-returns",
            new { payerUtin = utin, returnType, taxYear = year, monthId = month }))).GetProperty("isAlreadyFiled").GetBoolean();
        var rows = await Json(await client.PostAsJsonAsync("api/v1/get-temp-uploadedFile-by-batchId", new { returnType, batchId = "B1", payerUtin = utin }));

        Assert.True(await IsFiled(2041, 3));
        // The 2042 return exists but is marked deleted, so it must not count as filed.
        Assert.False(await IsFiled(2042, 3));
        // Monthly and Withholding seeds carry MonthId 3, so month 4 is expected to be filed only
        // for Annual and FormAReturns, whose seeds have no month.
        Assert.Equal(returnType is "Annual" or "FormAReturns", await IsFiled(2041, 4));
        // Only this payer's two B1 rows come back; its B2 row and the other payer's B1 row are
        // excluded.
        Assert.Equal([utin, utin], rows.EnumerateArray().Select(r => r.GetProperty("taxAgentUtin").GetString()));
    }

    [Theory]
    [InlineData("api/v1/validate-upload-returns")]
    [InlineData("api/v1/get-temp-uploadedFile-by-batchId")]
    public async Task Unknown_return_type_is_a_validation_error(string route)
    {
        // The lower-case "annual" is sent on purpose: both routes are expected to answer
        // BadRequest for it.
        var response = await (await factory.SignedInClientAsync()).PostAsJsonAsync(route, new { payerUtin = Unique(), returnType = "annual", batchId = "B1" });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }

    /// <summary>
    /// Appends the first 10 hex digits of a new GUID, so each call gives a different value.
    /// </summary>
    private static string Unique() => "T11-" + Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// EnsureSuccessStatusCode throws on any non-success status, so a failed call fails the test
    /// before any parsing.
    /// </summary>
    private static async Task<JsonElement> Json(HttpResponseMessage response) => await response.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<JsonElement>();

    /// <summary>
    /// Builds the filed-return entity for the return type. FormA and Withholding store the year as
    /// a string, and any type not named falls through to WithholdingReturn.
    /// </summary>
    private static object Filed(string type, string utin, int year, bool deleted) => type switch
    {
        "Annual" => new EmployerReturns { TaxAgentUtin = utin, TaxYear = year, IsDeleted = deleted },
        "Monthly" => new EmployerMonthlyReturns { TaxAgentUtin = utin, TaxYear = year, MonthId = 3, IsDeleted = deleted },
        "FormAReturns" => new EmployerFormAReturns { TaxAgentUtin = utin, Year = year.ToString(), IsDeleted = deleted },
        _ => new WithholdingReturn { TaxAgentUtin = utin, TaxYear = year.ToString(), MonthId = 3, IsDeleted = deleted }
    };

    /// <summary>
    /// Withholding has no staging entity, so its staged row is a WithholdingReturn whose
    /// WhtTransReferenceNumber carries the batch id.
    /// </summary>
    private static object Staged(string type, string utin, string batchId) => type switch
    {
        "Annual" => new EmployerAnnualReturnsTemp { TaxAgentUtin = utin, BatchId = batchId },
        "Monthly" => new EmployerMonthlyReturnsTemp { TaxAgentUtin = utin, BatchId = batchId },
        "FormAReturns" => new EmployerFormAReturnsTemp { TaxAgentUtin = utin, BatchId = batchId },
        _ => new WithholdingReturn { TaxAgentUtin = utin, WhtTransReferenceNumber = batchId }
    };

    /// <summary>
    /// Adds rows of mixed entity types in one AddRange and saves them in a single SaveChangesAsync
    /// inside a short-lived scope.
    /// </summary>
    private async Task SeedAsync(params object[] rows)
    {
        using var scope = factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
        db.AddRange(rows);
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Creates a user whose PayerUtin is a fresh value and signs in as that user. The assertion
    /// stops the test at once if Identity rejects the user.
    /// </summary>
    private async Task<(HttpClient Client, string Utin)> EmployerClientAsync()
    {
        var utin = Unique();
        var email = $"{utin}@employer.test";
        using (var scope = factory.Services.CreateScope())
        {
            var users = scope.ServiceProvider.GetRequiredService<UserManager<User>>();
            Assert.True((await users.CreateAsync(new User { UserName = email, Email = email, PayerUtin = utin }, "Employer@12345")).Succeeded);
        }

        return (await factory.SignedInClientAsync(email, "Employer@12345"), utin);
    }
}
