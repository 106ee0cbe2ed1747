/*
 * Integration tests for annual PAYE returns uploaded as spreadsheets: staging, filing, heading
 * checks, listings, under-deduction review and notice, late-return rules, and acknowledgement
 * mails. Shared helpers are internal static so AnnualReturnChangesTests can reuse them. Sheet
 * builds the workbook, and UploadAsync posts it with its parameters in a request header. Post and
 * Json assert an OK status before parsing the body. AgentAsync creates an agent through
 * UserManager and signs in as it, and Db runs database checks in a fresh scope.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Application.Abstractions.Data;
using Domain.Application.Entities;
using Domain.Application.Entities.LateSubmissionFines;
using Domain.Application.Entities.Users;
using Domain.Enums;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using NPOI.XSSF.UserModel;

namespace Backend.Tests;

/// <summary>
/// Each test uses its own tax year (2031 to 2043) and a new agent UTIN, because the ApiCollection
/// database is shared by all its classes.
/// </summary>
[Collection(nameof(ApiCollection))]
public sealed class AnnualReturnTests(ApiFactory factory)
{
    /// <summary>
    /// The expected heading row, in order. The heading test renames one of these or drops the last
    /// to provoke the route's column checks.
    /// </summary>
    internal static readonly string[] Headings = ["Surname", "Othernames", "StaffId", "TaxPayerUtin", "Months", "ClassOfEmployee", "TotalIncome", "BasicSalary", "HousingAllowance", "TransportAllowance", "OtherAllowances", "TaxDeducted", "TaxRemitted", "PensionContribution", "NHF", "JRBTin"];

    // Gross 3,000,000 less relief 800,000 and pension 240,000 is taxed 299,600; 6 months of 600,000 give 31,800.
    internal static readonly string[][] Lines =
    [
        ["Okafor", "Ada", "S1", "E1", "12", "Senior", "3000000", "1500000", "900000", "300000", "300000", "300000", "250000", "240000", "0", "J1"],
        ["Bello", "Musa", "S2", "E2", "6", "Junior", "600000", "300000", "180000", "60000", "60000", "10000", "10000", "48000", "0", "J2"]
    ];

    /// <summary>
    /// Uploading the same sheet at stage 1 only stages it, while stage 2 files it. The test follows
    /// both steps and then a duplicate filing.
    /// </summary>
    [Fact]
    public async Task Upload_stages_a_batch_then_files_lines_with_tax_totals_and_documents()
    {
        var (client, utin) = await AgentAsync();
        var template = await client.GetAsync("api/v1/annual-returns-templates");
        Assert.Equal(HttpStatusCode.OK, template.StatusCode);

        // Stage 1 answers with a batch id as a string. Both sheet lines must then sit in the temp
        // table under that batch and this agent.
        var staged = await Json(await UploadAsync(client, Sheet(Headings, Lines), 2031, 1));
        var batchId = staged.GetProperty("data").GetString();
        Assert.Equal(2, await Db(db => db.Set<EmployerAnnualReturnsTemp>().CountAsync(x => x.BatchId == batchId && x.TaxAgentUtin == utin)));

        var filed = await Json(await UploadAsync(client, Sheet(Headings, Lines), 2031, 2, withDocument: true));
        var id = filed.GetProperty("data").GetInt64();
        var header = await Db(db => db.Set<EmployerReturns>().SingleAsync(x => x.Id == id));
        Assert.Equal(utin, header.TaxAgentUtin);
        // 310,000 equals the TaxDeducted column summed, 300,000 + 10,000. It does not equal the
        // TaxRemitted sum of 260,000.
        Assert.Equal(310000m, header.TotalAmount);
        // The filed header records a path to the saved sheet, and that file must exist on disk
        // under the factory's upload folder.
        Assert.True(File.Exists(header.ReturnFilePath));
        var taxes = await Db(db => db.Set<EmployerAnnualReturns>().Where(x => x.EmployerReturnsId == id).OrderBy(x => x.StaffId).Select(x => x.TaxPayable).ToListAsync());
        // Ordered by StaffId, so S1 (Okafor, 299,600) comes before S2 (Bello, 31,800).
        Assert.Equal(new decimal?[] { 299600m, 31800m }, taxes);
        Assert.Equal(1, await Db(db => db.Set<EmployerSupportDoc>().CountAsync(x => x.EmployerReturnsId == id && x.ReturnType == (int)ReturnTypes.Annual && x.TaxYear == 2031)));

        // A second stage-2 filing for a year the agent has already filed is answered Conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await UploadAsync(client, Sheet(Headings, Lines), 2031, 2)).StatusCode);
    }

    [Theory]
    [InlineData("GrossPay", "Invalid column heading 'GrossPay'")]
    [InlineData(null, "Missing column heading 'JRBTin'")]
    public async Task Upload_with_headings_unlike_the_template_is_refused(string renamed, string message)
    {
        var (client, utin) = await AgentAsync();
        // With renamed null the last heading, JRBTin, is dropped. Otherwise TotalIncome is
        // replaced by the given name.
        var headings = renamed is null ? Headings[..^1] : Headings.Select(h => h == "TotalIncome" ? renamed : h).ToArray();

        // The data row is cut to the heading count so every row has as many cells as the heading
        // row.
        var response = await UploadAsync(client, Sheet(headings, [Lines[0][..headings.Length]]), 2031, 1);

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains(message, await response.Content.ReadAsStringAsync());
        // A refused upload must leave nothing staged for the agent.
        Assert.False(await Db(db => db.Set<EmployerAnnualReturnsTemp>().AnyAsync(x => x.TaxAgentUtin == utin)));
    }

    [Fact]
    public async Task Lists_detail_and_lines_answer_from_the_filed_return()
    {
        // This agent also holds the Admin role.
        var (client, utin) = await AgentAsync(true);
        var id = (await Json(await UploadAsync(client, Sheet(Headings, Lines), 2032, 2, withDocument: true))).GetProperty("data").GetInt64();

        var list = await Post(client, "get-all-annual-returns-list", new { taxYear = "2032" });
        Assert.Equal(310000m, list.GetProperty("data").EnumerateArray().Single(x => x.GetProperty("id").GetInt64() == id).GetProperty("totalAmount").GetDecimal());
        var summary = await Post(client, "get-annual-returns-summary", new { });
        Assert.Equal(1, summary.EnumerateArray().Single(x => x.GetProperty("taxYear").GetInt32() == 2032).GetProperty("returnCount").GetInt32());
        // Both detail routes are expected to give the same shape and values for the same return.
        foreach (var route in new[] { "annual-return-detail", "get-annual-return-detail" })
        {
            var detail = await Post(client, route, new { TaxYear = 2032, EmployerReturnsId = id });
            Assert.Equal(id, detail.GetProperty("annualReturnList")[0].GetProperty("id").GetInt64());
            Assert.Equal(1, detail.GetProperty("employerSupportDocList").GetArrayLength());
            Assert.Equal("310,000.00", detail.GetProperty("annualAmount").GetString());
        }

        var lines = await Post(client, "get-annual-return-details-with-review", new { taxYear = 2032 });
        // Lines again come back ordered by surname, Bello before Okafor.
        Assert.Equal(new[] { "Bello", "Okafor" }, lines.GetProperty("data").EnumerateArray().Select(x => x.GetProperty("surname").GetString()));
    }

    [Theory]
    [InlineData(0, "21,400.00", "50,000.00")]
    [InlineData(300000, "21,400.00", "10,000.00")]
    public async Task Review_and_notice_give_the_same_under_deduction_and_under_remittance(decimal verified, string underDeduction, string underRemittance)
    {
        var (client, utin) = await AgentAsync();
        var id = (await Json(await UploadAsync(client, Sheet(Headings, Lines), 2033, 2))).GetProperty("data").GetInt64();
        // The header is changed directly in the database. Setting CreatedAt to 31 January of the
        // following year keeps the return on time, by the rule checked in the late-return test.
        await Db(async db => { var header = await db.Set<EmployerReturns>().SingleAsync(x => x.Id == id); (header.VerifiedAmountPaid, header.CreatedAt) = (verified, new DateTime(2034, 1, 31, 10, 0, 0)); return await db.SaveChangesAsync(); });
        var admin = await factory.SignedInClientAsync();

        var review = (await Post(admin, "get-all-annual-review-returns-list", new { taxYear = "2033" })).EnumerateArray().Single(x => x.GetProperty("taxAgentUtin").GetString() == utin);
        // Under-deduction is tax payable minus tax deducted: 331,400 − 310,000 = 21,400.
        // Under-remittance is tax deducted minus what was paid. With no verified amount that is
        // the TaxRemitted sum, 310,000 − 260,000 = 50,000. With 300,000 verified it is 310,000 −
        // 300,000 = 10,000.
        Assert.Equal((underDeduction, underRemittance), (review.GetProperty("underDeduction").GetString(), review.GetProperty("underRemittance").GetString()));
        Assert.False(review.GetProperty("isLateFine").GetBoolean());

        var notice = await Post(admin, "annual-return-underRemittance-notice", new { SentString = "today", ReferenceNumber = utin, EmailAddress = "x@y.z", TaxYear = 2033, ReportVersion = "1" });
        // The notice comes back as a base64 string holding a workbook. Its first sheet is read
        // with labels in column A and values in column B.
        var sheet = new XSSFWorkbook(new MemoryStream(notice.GetBytesFromBase64())).GetSheetAt(0);
        // Row 0 is skipped as a heading. A repeated label in column A would make ToDictionary
        // throw.
        var cells = Enumerable.Range(1, sheet.LastRowNum).ToDictionary(r => sheet.GetRow(r).GetCell(0).StringCellValue, r => sheet.GetRow(r).GetCell(1).StringCellValue);
        Assert.Equal((underDeduction, underRemittance), (cells["Under-deduction"], cells["Under-remittance"]));
        Assert.Equal(HttpStatusCode.Unauthorized, (await factory.CreateClient().PostAsJsonAsync("api/v1/annual-return-underRemittance-notice", new { ReferenceNumber = utin, TaxYear = 2033 })).StatusCode);
        // The agent's own client is signed in but lacks the role the notice needs, so it gets
        // Forbidden rather than Unauthorized.
        Assert.Equal(HttpStatusCode.Forbidden, (await client.PostAsJsonAsync("api/v1/annual-return-underRemittance-notice", new { ReferenceNumber = utin, TaxYear = 2033 })).StatusCode);
        var unknown = await admin.PostAsJsonAsync("api/v1/annual-return-underRemittance-notice", new { ReferenceNumber = "no-such-utin", TaxYear = 2033 });
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
    }

    [Theory]
    [InlineData(2041, null, false)]
    [InlineData(2001, null, true)]
    [InlineData(2042, "2000-06-30", true)]
    [InlineData(2043, null, false, "2044-01-31T10:00:00")]
    public async Task Late_returns_follow_the_years_fine_date_or_31_January(int year, string fineDate, bool late, string filedAt = null)
    {
        var (client, utin) = await AgentAsync();
        await Db(db =>
        {
            // A fine row is added only when the case gives a date. Otherwise the route must fall
            // back to 31 January of the next year.
            if (fineDate is not null)
            {
                db.Set<LateSubmissionFine>().Add(new LateSubmissionFine { Year = year, FinalSubmissionDate = DateTime.Parse(fineDate), IsActive = true });
            }

            // filedAt defaults to the current UTC time, which is far past the deadline of an old
            // year such as 2001.
            db.Set<EmployerReturns>().Add(new EmployerReturns { TaxAgentUtin = utin, TaxYear = year, ReturnType = (int)ReturnTypes.Annual, IsDeleted = false, CreatedAt = filedAt is null ? DateTime.UtcNow : DateTime.Parse(filedAt) });
            return db.SaveChangesAsync();
        });

        var rows = await Post(client, "get-late-annual-return-submit", new { taxYear = $"{year}" });

        Assert.Equal(late ? 1 : 0, rows.GetArrayLength());
    }

    [Theory]
    [InlineData("Annual", "2035 Annual Return Acknowledgement.")]
    [InlineData("Monthly", "March Monthly Return Acknowledgement.")]
    [InlineData("Withholding", "March, 2035 Withholding Return Acknowledgement.")]
    [InlineData("FormAReturns", "2035 Form A Return Acknowledgement.")]
    public async Task Acknowledgement_mail_of_each_return_type_reaches_the_agent(string type, string subject)
    {
        var (client, utin) = await AgentAsync();
        await Db(db =>
        {
            // One row of each return kind is seeded for 2035, month 3, so every TypeOfReturn case
            // finds something to acknowledge.
            db.Set<EmployerAnnualReturns>().Add(new EmployerAnnualReturns { TaxAgentUtin = utin, TaxYear = 2035, ReturnType = (int)ReturnTypes.Annual, UploadMode = "Upload" });
            db.Set<EmployerMonthlyReturnSummary>().Add(new EmployerMonthlyReturnSummary { TaxAgentUtin = utin, TaxYear = 2035, MonthId = 3, CreatedOn = DateTime.UtcNow });
            db.Set<WithholdingReturn>().Add(new WithholdingReturn { TaxAgentUtin = utin, TaxYear = "2035", MonthId = 3, WhtTransReferenceNumber = utin, IsDeleted = false });
            db.Set<EmployerFormAReturns>().Add(new EmployerFormAReturns { TaxAgentUtin = utin, Year = "2035", WorkedOn = false });
            return db.SaveChangesAsync();
        });

        var sent = await Post(client, "send-returns-acknowledgedment-mail", new { WhtTransReferenceNumber = utin, Month = "March", TaxAgentUtin = utin, TypeOfReturn = type, TaxYear = 2035 });

        Assert.Equal(1, sent.GetProperty("statusId").GetInt32());
        string mail = null;
        // The mail is written to the pickup folder as a file. The loop checks up to 50 times, 200
        // ms apart (about 10 seconds), for a file addressed to this agent.
        for (var i = 0; i < 50 && mail is null; i++, await Task.Delay(200))
        {
            mail = Directory.Exists(factory.MailFolder) ? Directory.GetFiles(factory.MailFolder).Select(File.ReadAllText).FirstOrDefault(m => m.Contains($"To: {utin}@annual.test")) : null;
        }
        // A missing mail turns into the text "no mail", so the assertion fails with a message
        // instead of on a null.
        Assert.Contains($"Subject: {subject}", mail ?? "no mail");
    }

    private async Task<(HttpClient, string)> AgentAsync(bool alsoAdmin = false)
    {
        // "AN" plus the GUID's hex, cut to 14 characters, gives a new UTIN per call. The same
        // value also forms the user name and email.
        var utin = $"AN{Guid.NewGuid():N}"[..14];
        using var scope = factory.Services.CreateScope();
        // The user is created through UserManager directly, not through the register route, so
        // roles can be set here before signing in.
        var users = scope.ServiceProvider.GetRequiredService<UserManager<User>>();
        var user = new User { UserName = $"{utin}@annual.test", Email = $"{utin}@annual.test", FirstName = "Agent", PayerUtin = utin };
        await users.CreateAsync(user, "Agent@12345");
        await users.AddToRolesAsync(user, alsoAdmin ? ["TaxAgent", "Admin"] : ["TaxAgent"]);
        return (await factory.SignedInClientAsync($"{utin}@annual.test", "Agent@12345"), utin);
    }

    private async Task<T> Db<T>(Func<IUnitOfWork, Task<T>> work)
    {
        using var scope = factory.Services.CreateScope();
        return await work(scope.ServiceProvider.GetRequiredService<IUnitOfWork>());
    }

    /// <summary>
    /// The sheet goes in form field "file" and the optional document in "doc". The year, document
    /// name and stage travel as JSON in the selectedReturnParameters header. Stage 1 stages the
    /// lines and stage 2 files them.
    /// </summary>
    internal static async Task<HttpResponseMessage> UploadAsync(HttpClient client, byte[] sheet, int year, int stage, bool withDocument = false)
    {
        using var form = new MultipartFormDataContent { { new ByteArrayContent(sheet), "file", "annual.xlsx" } };
        if (withDocument)
        {
            form.Add(new ByteArrayContent("payroll"u8.ToArray()), "doc", "payroll.txt");
        }
        using var request = new HttpRequestMessage(HttpMethod.Post, "api/v1/import-annual-return") { Content = form };
        request.Headers.Add("selectedReturnParameters", JsonSerializer.Serialize(new { TaxYear = year, SupportDocName = "Payroll", ProcessingStage = stage }));
        return await client.SendAsync(request);
    }

    /// <summary>
    /// Row 0 holds the headings and each later row one string array. Every cell is written as text,
    /// numbers included.
    /// </summary>
    internal static byte[] Sheet(string[] headings, string[][] rows)
    {
        var workbook = new XSSFWorkbook();
        var sheet = workbook.CreateSheet();
        foreach (var (values, r) in rows.Prepend(headings).Select((v, r) => (v, r)))
        {
            var row = sheet.CreateRow(r);
            for (var c = 0; c < values.Length; c++)
            {
                row.CreateCell(c).SetCellValue(values[c]);
            }
        }
        using var stream = new MemoryStream();
        workbook.Write(stream);
        return stream.ToArray();
    }

    /// <summary>
    /// Goes through Json, so a non-OK answer fails the test here. Tests that expect an error status
    /// call PostAsJsonAsync directly instead.
    /// </summary>
    internal static async Task<JsonElement> Post(HttpClient client, string route, object body) =>
        await Json(await client.PostAsJsonAsync($"api/v1/{route}", body));

    internal static async Task<JsonElement> Json(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }
}
