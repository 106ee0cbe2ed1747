/*
 * Tests the Form A return import and read endpoints for tax year 2091. Sheet builds each upload as
 * an in-memory NPOI workbook. UploadAsync posts it as multipart along with a supporting document,
 * and a selectedReturnParameters header carries the year and processing stage. The tests expect
 * stage 1 only to stage the sheet and stage 2 to file it. Every test signs in its own agent from
 * AgentAsync with a fresh PayerUtin, so per-agent lists can be checked against a known set of
 * rows. Expected tax figures come from PersonalIncomeTax.Compute rather than from fixed numbers.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Application.Abstractions.Data;
using Application.Helper;
using Domain.Application.Entities;
using Domain.Application.Entities.Users;
using Domain.Enums;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using NPOI.XSSF.UserModel;

namespace Backend.Tests;

[Collection(nameof(ApiCollection))]
public sealed class FormAReturnTests(ApiFactory factory)
{
    private const int Year = 2091;
    /// <summary>
    /// The expected template heading order. The rejection tests rename or drop entries from it to
    /// build sheets that break the template.
    /// </summary>
    private static readonly string[] Headings = ["Surname", "Othernames", "ClassOfEmployee", "StaffId", "TaxPayerUtin", "BasicSalary", "HousingAllowance", "TransportAllowance", "OtherAllowances", "TotalIncome", "PensionRelief", "NHFRelief", "NHISRelief"];

    [Fact]
    public async Task Upload_checks_and_stages_then_files_the_sheet()
    {
        var (agent, utin) = await AgentAsync();
        var template = await agent.GetAsync("api/v1/form-a-returns-templates");
        Assert.Equal(HttpStatusCode.OK, template.StatusCode);

        // A stage 1 upload reports filed as false, and no return detail exists yet, so the detail
        // call answers NotFound.
        var staged = await Json(await UploadAsync(agent, Sheet(Headings, Line("Okafor", 4_200_000)), 1));
        Assert.False((bool)staged["data"]["filed"]);
        Assert.Equal(HttpStatusCode.NotFound, (await DetailAsync(agent, utin)).StatusCode);

        // A stage 2 upload of two lines files both, and the response reports a count of 2.
        var filed = await Json(await UploadAsync(agent, Sheet(Headings, Line("Okafor", 4_200_000), Line("Bello", 1_800_000)), 2));
        Assert.Equal(2, (int)filed["data"]["count"]);
        using var scope = factory.Services.CreateScope();
        var docs = scope.ServiceProvider.GetRequiredService<IUnitOfWork>().Set<EmployerSupportDoc>();
        // The supporting document is stored against the agent, the Form A return type and the
        // year, and it keeps the uploaded file name.
        Assert.Equal("payslips.txt", (await docs.SingleAsync(x => x.TaxAgentUtin == utin && x.ReturnType == (int)ReturnTypes.FormAReturns && x.TaxYear == Year)).FileName);
    }

    [Theory]
    [InlineData(4_200_000, 336_000, 0)]
    [InlineData(1_200_000, 96_000, 30_000)]
    [InlineData(150_000, 0, 0)]
    public async Task One_return_shows_each_line_with_the_tax_of_the_one_rule(int income, int pension, int nhf)
    {
        var (agent, utin) = await AgentAsync();
        // TotalIncome is left blank, so the line's income is the sum of its pay items.
        object[] line = ["Okafor", "Ada", "Senior", "S1", "TP1", income / 2, income / 4, income / 4, 0, null, pension, nhf, 0];
        // The pay items are half, a quarter and a quarter of the income, so they add back to it;
        // for 4,200,000 that is 2,100,000 + 1,050,000 + 1,050,000.
        await UploadAsync(agent, Sheet(Headings, line), 2);

        var detail = await Json(await DetailAsync(agent, utin));
        var filed = detail["lines"][0];
        // The expected figures come from the same rule the server is expected to apply, with
        // pension plus NHF as the reliefs. For 1,200,000 the reliefs given are 96,000 + 30,000 =
        // 126,000.
        var expected = PersonalIncomeTax.Compute(income, pension + nhf, 12);
        Assert.Equal(income, (decimal)filed["totalIncome"]);
        Assert.Equal(expected.TotalRelief, (decimal)filed["reliefs"]);
        Assert.Equal(expected.TaxPayable, (decimal)filed["taxPayable"]);
        Assert.Equal((double)expected.MonthlyTax, (double)filed["totalMonthlyTaxPayable"]);
        // With one line on the return, the return's total tax equals that line's tax.
        Assert.Equal(expected.TaxPayable, (decimal)detail["totalTaxPayable"]);
    }

    [Fact]
    public async Task Lists_answer_each_agent_with_its_own_returns_and_staff_with_all()
    {
        var (first, firstUtin) = await AgentAsync();
        var (second, secondUtin) = await AgentAsync();
        await UploadAsync(first, Sheet(Headings, Line("Okafor", 4_200_000), Line("Bello", 1_800_000)), 2);
        await UploadAsync(second, Sheet(Headings, Line("Adeyemi", 3_000_000)), 2);
        var admin = await factory.SignedInClientAsync();

        // Each list route is checked three ways: an anonymous client gets Unauthorized, the agent
        // sees only its own row with both staff counted, and the default signed-in client sees
        // both agents.
        foreach (var route in new[] { "get-formA-returns-list", "get-formA-return-details", "get-formA-return-summary", "get-all-annual-formA-return" })
        {
            // factory.CreateClient() is not signed in, unlike the clients from
            // SignedInClientAsync.
            Assert.Equal(HttpStatusCode.Unauthorized, (await factory.CreateClient().PostAsJsonAsync($"api/v1/{route}", new { })).StatusCode);
            var own = await ListAsync(first, route);
            var row = Assert.Single(own);
            Assert.Equal(firstUtin, (string)row["taxAgentUtin"]);
            Assert.Equal(2, (int)row["staffCount"]);
            var all = await ListAsync(admin, route);
            Assert.Contains(all, r => (string)r["taxAgentUtin"] == firstUtin);
            Assert.Contains(all, r => (string)r["taxAgentUtin"] == secondUtin);
        }

        var monthly = (await ListAsync(first, "get-formA-return-details")).Single();
        // Yearly income 4,200,000 + 1,800,000 = 6,000,000, so the monthly figure is 6,000,000 / 12
        // = 500,000.
        Assert.Equal("500,000.00", (string)monthly["totalFormAMonthIncomeFormated"]);
        var yearly = (await ListAsync(first, "get-formA-returns-list")).Single();
        Assert.Equal("6,000,000.00", (string)yearly["totalFormAMonthIncomeFormated"]);
    }

    [Fact]
    public async Task Download_streams_the_uploaded_sheet_to_its_agent_only()
    {
        var (agent, utin) = await AgentAsync();
        var (other, _) = await AgentAsync();
        var sheet = Sheet(Headings, Line("Okafor", 4_200_000));
        await UploadAsync(agent, sheet, 2);
        // The id of the filed line is read from the detail response and then used to ask for the
        // download.
        var id = (long)(await Json(await DetailAsync(agent, utin)))["lines"][0]["id"];

        var download = await agent.GetAsync($"api/v1/get-download-annual-forma-returns-submitted?id={id}");
        // The bytes must be exactly the workbook that was uploaded.
        Assert.Equal(sheet, await download.Content.ReadAsByteArrayAsync());
        // A different agent asking for the same id gets BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await other.GetAsync($"api/v1/get-download-annual-forma-returns-submitted?id={id}")).StatusCode);
    }

    [Theory]
    [InlineData("Class", null, "Invalid column heading 'Class' at position 3")]
    [InlineData(null, null, "Missing column heading 'NHISRelief'")]
    [InlineData("ClassOfEmployee", "abc", "BasicSalary 'abc' is not a number")]
    public async Task Upload_refuses_a_sheet_off_the_template(string thirdHeading, string basicSalary, string message)
    {
        var (agent, _) = await AgentAsync();
        // A null heading drops the last heading, NHISRelief. Otherwise the heading at index 2 is
        // replaced, which the expected message calls position 3.
        var headings = thirdHeading is null ? Headings[..^1] : [.. Headings[..2], thirdHeading, .. Headings[3..]];
        // BasicSalary is written as text; "100" is expected to parse, while "abc" must be reported
        // as not a number.
        object[] line = ["Okafor", "Ada", "Senior", "S1", "TP1", basicSalary ?? "100", 0, 0, 0, 100, 0, 0, 0];

        // The line is cut to the heading count so that the row never has more cells than the sheet
        // has headings.
        var response = await UploadAsync(agent, Sheet(headings, line[..headings.Length]), 2);

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains(message, await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Builds a template line whose staff id is the surname and whose TotalIncome equals
    /// BasicSalary, with every other pay item and relief at zero.
    /// </summary>
    private static object[] Line(string surname, int income) => [surname, "Ada", "Senior", surname, "TP1", income, 0, 0, 0, income, 0, 0, 0];

    private async Task<(HttpClient Client, string Utin)> AgentAsync()
    {
        // "FA-" plus 13 hex digits of a new GUID gives a 16-character identifier, which also forms
        // the email. The account is created already activated.
        var utin = $"FA-{Guid.NewGuid():N}"[..16];
        using (var scope = factory.Services.CreateScope())
        {
            var email = $"{utin}@forma.test";
            var user = new User { UserName = email, Email = email, FirstName = "Agent", LastName = utin, PayerUtin = utin, IsAccountActivated = true };
            Assert.True((await scope.ServiceProvider.GetRequiredService<UserManager<User>>().CreateAsync(user, "Agent@12345")).Succeeded);
        }

        return (await factory.SignedInClientAsync($"{utin}@forma.test", "Agent@12345"), utin);
    }

    /// <summary>
    /// The headings become row 0 and each data line the next row. Ints are written as numeric cells
    /// and other values as text. A null leaves its cell uncreated, which is how a blank TotalIncome
    /// is produced.
    /// </summary>
    private static byte[] Sheet(string[] headings, params object[][] rows)
    {
        var workbook = new XSSFWorkbook();
        var sheet = workbook.CreateSheet("FormA");
        foreach (var (values, r) in rows.Prepend(headings).Select((values, r) => (values, r)))
        {
            var row = sheet.CreateRow(r);
            for (var c = 0; c < values.Length; c++)
            {
                if (values[c] is int number) row.CreateCell(c).SetCellValue(number);
                else if (values[c] is not null) row.CreateCell(c).SetCellValue(values[c].ToString());
            }
        }

        using var stream = new MemoryStream();
        workbook.Write(stream);
        return stream.ToArray();
    }

    private static async Task<HttpResponseMessage> UploadAsync(HttpClient client, byte[] sheet, int stage)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "api/v1/import-formA-return")
        {
            Content = new MultipartFormDataContent { { new ByteArrayContent(sheet), "file", "formA.xlsx" }, { new ByteArrayContent("payslips"u8.ToArray()), "doc", "payslips.txt" } }
        };
        // The year and processing stage travel in this JSON header, not in the multipart body.
        request.Headers.Add("selectedReturnParameters", JsonSerializer.Serialize(new { TaxYear = Year, ProcessingStage = stage }));
        return await client.SendAsync(request);
    }

    private static Task<HttpResponseMessage> DetailAsync(HttpClient client, string utin) =>
        client.PostAsJsonAsync("api/v1/get-form-a-return-detail", new { taxAgentUtin = utin, taxYear = Year.ToString() });

    /// <summary>
    /// Every list call asks for the same year as a string with selectedMonth "6", and expects a
    /// JSON array back.
    /// </summary>
    private static async Task<JsonArray> ListAsync(HttpClient client, string route) =>
        (await Json(await client.PostAsJsonAsync($"api/v1/{route}", new { taxYear = Year.ToString(), selectedMonth = "6" }))).AsArray();

    private static async Task<JsonNode> Json(HttpResponseMessage response)
    {
        // The response body is the assertion message, so a failed call shows the server's error
        // text.
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        return JsonNode.Parse(await response.Content.ReadAsStringAsync());
    }
}
