/*
 * Integration tests that file a complete annual return through the HTTP API, then call the routes
 * that review, amend, withdraw and download it, plus the clearance-status and document-category
 * routes. FiledAsync registers a new user through the admin client and signs in as that user. It
 * then uploads the shared sheet at processing stage 2 with a supporting document and returns the
 * client, the user's PayerUtin read from the database, and the new return id. Db opens its own DI
 * scope for each query. Sheet, Headings, Lines, Post, Json and UploadAsync come from
 * AnnualReturnTests through the static import.
 */
using System.Net;
using System.Net.Http.Json;
using Application.Abstractions.Data;
using Domain.Application.Entities;
using Domain.Application.Entities.DATccApplications;
using Domain.Application.Entities.DocumentCategories;
using Domain.Application.Entities.Users;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using static Backend.Tests.AnnualReturnTests;

namespace Backend.Tests;

/// <summary>
/// The collection fixture gives these tests one ApiFactory, and so one database, shared with the
/// other classes in ApiCollection. Each test therefore uses its own tax year (2051 to 2055) and new
/// users, so rows left by other tests do not change its counts.
/// </summary>
[Collection(nameof(ApiCollection))]
public sealed class AnnualReturnChangesTests(ApiFactory factory)
{
    /// <summary>
    /// Built once so every filing in this class uploads the same bytes, which lets the download
    /// test compare the stored sheet byte for byte.
    /// </summary>
    private static readonly byte[] Uploaded = Sheet(Headings, Lines);

    [Fact]
    public async Task Reviews_list_the_filed_return_and_its_staff()
    {
        var (client, utin, _) = await FiledAsync(2051);
        var admin = await factory.SignedInClientAsync();

        // The agent's own review for 2051 has one entry, because the agent is new and has filed
        // only once. The expected totals come from the two sheet lines: income 3,000,000 + 600,000
        // = 3,600,000 and tax 299,600 + 31,800 = 331,400.
        var review = (await Post(client, "get-annual-review", new { taxYear = "2051" })).EnumerateArray().Single();
        Assert.Equal((utin, 2L, "3,600,000.00", "331,400.00"), (review.GetProperty("taxAgentUtin").GetString(), review.GetProperty("staffCount").GetInt64(),
            review.GetProperty("totalFormAMonthIncomeFormated").GetString(), review.GetProperty("totalFormAMonthTaxComputedFormated").GetString()));
        var all = await Post(admin, "get-all-annual-review", new { taxYear = "2051", taxAgentUtin = utin });
        // The admin's staff listing expects the surnames in alphabetical order, Bello before
        // Okafor, which is the reverse of their order in the sheet.
        Assert.Equal(new[] { "Bello", "Okafor" }, all.EnumerateArray().Select(x => x.GetProperty("surname").GetString()));
        // The filter is a field, operator, value triple. The single matching staff line is
        // Okafor's, whose tax of 299,600 is worked in the comment on AnnualReturnTests.Lines.
        var staff = await Post(admin, "get-search-staff-in-returns", new { taxAgentUtin = utin, loadOptions = new { filter = new[] { "staffId", "=", "S1" } } });
        Assert.Equal(299600m, staff.GetProperty("data").EnumerateArray().Single().GetProperty("taxPayable").GetDecimal());
    }

    [Fact]
    public async Task Payer_details_and_withdrawal_change_only_a_filed_year()
    {
        var (client, utin, id) = await FiledAsync(2052);
        var admin = await factory.SignedInClientAsync();

        await Post(admin, "update-payer-info-employer-return", new { PayerUtin = utin, TaxYear = 2052, Area = "Ikeja", Number = "12", VerifiedAmountPaid = 250000 });
        var header = await Db(db => db.Set<EmployerReturns>().SingleAsync(x => x.Id == id));
        Assert.Equal(("Ikeja", "12", 250000m), (header.Area, header.HouseNumber, header.VerifiedAmountPaid));
        // The agent filed no return for 2050, so the same update for that year is answered
        // NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PostAsJsonAsync("api/v1/update-payer-info-employer-return", new { PayerUtin = utin, TaxYear = 2050 })).StatusCode);

        // Without a bearer token the withdrawal route answers Unauthorized before it looks at any
        // return.
        Assert.Equal(HttpStatusCode.Unauthorized, (await factory.CreateClient().PostAsJsonAsync("api/v1/employers/withdraw-annual-return", new { TaxYear = 2052 })).StatusCode);
        await Post(client, "employers/withdraw-annual-return", new { TaxYear = 2052 });
        // Withdrawal is checked as a soft delete across three tables. The header, its annual lines
        // and its support documents must all end with IsDeleted true. The header check reads
        // "every row is either another return or deleted".
        Assert.True(await Db(async db => await db.Set<EmployerReturns>().AllAsync(x => x.Id != id || x.IsDeleted == true)
            && await db.Set<EmployerAnnualReturns>().Where(x => x.EmployerReturnsId == id).AllAsync(x => x.IsDeleted == true)
            && await db.Set<EmployerSupportDoc>().Where(x => x.EmployerReturnsId == id).AllAsync(x => x.IsDeleted == true)));
        // A second withdrawal of the same year finds no live return and answers NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("api/v1/employers/withdraw-annual-return", new { TaxYear = 2052 })).StatusCode);
    }

    [Fact]
    public async Task Downloads_give_the_sheet_the_document_and_the_lines_to_their_payer_only()
    {
        var (client, _, id) = await FiledAsync(2053);
        var docId = await Db(db => db.Set<EmployerSupportDoc>().Where(x => x.EmployerReturnsId == id).Select(x => x.Id).SingleAsync());

        // The stored sheet must come back identical to the uploaded bytes.
        Assert.Equal(Uploaded, await client.GetByteArrayAsync($"api/v1/get-download-annual-returns-submitted?id={id}"));
        // "payroll" is the text UploadAsync sends as the supporting document.
        Assert.Equal("payroll", await client.GetStringAsync($"api/v1/get-download-annual-doc-returns-submitted?id={docId}"));
        var csv = await (await client.PostAsJsonAsync("api/v1/returns-annual-download-submitted-for-tax-smart", new { Id = id })).Content.ReadAsStringAsync();
        // The export must have three non-empty lines, one more than the two staff lines in the
        // sheet.
        Assert.Equal(3, csv.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
        Assert.Contains(",Bello,Musa,S2,E2,6,Junior,600000", csv);

        // A second, unrelated payer files the same year. This gives a signed-in client that owns a
        // return but not the first one.
        var (other, _, _) = await FiledAsync(2053);
        // Each of the three downloads requested by another payer must be refused with BadRequest.
        // So must the sheet download of a return id that does not exist (987654), even when asked
        // for by the return's own owner.
        foreach (var response in new[] { await other.GetAsync($"api/v1/get-download-annual-returns-submitted?id={id}"),
            await other.GetAsync($"api/v1/get-download-annual-doc-returns-submitted?id={docId}"),
            await other.PostAsJsonAsync("api/v1/returns-annual-download-submitted-for-tax-smart", new { Id = id }),
            await client.GetAsync("api/v1/get-download-annual-returns-submitted?id=987654") })
        {
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }
    }

    [Theory]
    [InlineData(2054, "TCC-A", 1)]
    [InlineData(2055, "TCC-B", 0)]
    [InlineData(null, "TCC-B", 0)]
    public async Task Clearance_status_answers_the_application_for_the_year(int? year, string applicationNo, int statusId)
    {
        // A unique reference per run keeps these periods and applications apart from rows added by
        // other runs in the shared database.
        var payer = $"TCC{Guid.NewGuid():N}";
        await Db(async db =>
        {
            var periods = new[] { new FiscalPeriod { Year = 2054, TransType = payer }, new FiscalPeriod { Year = 2055, TransType = payer } };
            db.Set<FiscalPeriod>().AddRange(periods);
            // The periods are saved first so their generated Ids exist before the applications
            // point at them through PeriodID.
            await db.SaveChangesAsync();
            db.Set<DATccApplication>().AddRange(
                new DATccApplication { PayerReferenceNo = payer, ApplicationNo = "TCC-A", PeriodID = periods[0].Id, IsApproved = true, ApplicationDate = new DateTime(2055, 1, 5) },
                new DATccApplication { PayerReferenceNo = payer, ApplicationNo = "TCC-B", PeriodID = periods[1].Id, ApplicationDate = new DateTime(2056, 1, 5) });
            return await db.SaveChangesAsync();
        });
        var client = await factory.SignedInClientAsync();

        // The taxYear parameter is left off entirely when year is null, to test the route's answer
        // when no year is given.
        var status = await Json(await client.GetAsync($"api/v1/get-tcc-info-status?taxPayerRefNo={payer}{(year is null ? "" : $"&taxYear={year}")}"));

        // For 2054 the route answers the approved TCC-A with status 1. For 2055 it answers the
        // unapproved TCC-B with 0. With no year it also answers TCC-B, the later application by
        // both period year and application date.
        Assert.Equal((statusId, applicationNo), (status.GetProperty("statusId").GetInt32(), status.GetProperty("data").GetProperty("applicationNo").GetString()));
        // No application exists for 2056, so that year is answered NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/v1/get-tcc-info-status?taxPayerRefNo={payer}&taxYear=2056")).StatusCode);
    }

    [Fact]
    public async Task Document_categories_are_listed_from_the_table()
    {
        // The random name lets the filter below match exactly the one category this test adds.
        var name = $"Cat{Guid.NewGuid():N}";
        await Db(db => { db.Set<DocumentCategory>().Add(new DocumentCategory { CategoryId = Guid.NewGuid(), CategoryName = name, IsCompulsory = true }); return db.SaveChangesAsync(); });

        var rows = await Post(await factory.SignedInClientAsync(), "get-document-category", new { loadOptions = new { filter = new[] { "categoryName", "=", name } } });

        Assert.True(rows.GetProperty("data").EnumerateArray().Single().GetProperty("isCompulsory").GetBoolean());
    }

    /// <summary>
    /// A new email per call gives a new payer each time, so two filings of the same year (as in the
    /// download test) belong to different users. Registration goes through the admin client, and
    /// the new user then signs in with the password given there.
    /// </summary>
    private async Task<(HttpClient Client, string Utin, long Id)> FiledAsync(int year)
    {
        var email = $"{Guid.NewGuid():N}@changes.test";
        await Post(await factory.SignedInClientAsync(), "users/register", new { Email = email, FirstName = "Emp", LastName = "Loyer", Password = "Agent@12345" });
        var client = await factory.SignedInClientAsync(email, "Agent@12345");
        // Stage 2 with a document files the return, and the response's data holds the new
        // EmployerReturns id.
        var id = (await Json(await UploadAsync(client, Uploaded, year, 2, withDocument: true))).GetProperty("data").GetInt64();
        return (client, await Db(db => db.Set<User>().Where(u => u.Email == email).Select(u => u.PayerUtin).SingleAsync()), id);
    }

    /// <summary>
    /// Each call gets a new DI scope and so a new unit of work, which keeps it from reusing
    /// entities tracked by an earlier call.
    /// </summary>
    private async Task<T> Db<T>(Func<IUnitOfWork, Task<T>> work)
    {
        using var scope = factory.Services.CreateScope();
        return await work(scope.ServiceProvider.GetRequiredService<IUnitOfWork>());
    }
}
