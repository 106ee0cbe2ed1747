/*
 * Integration tests for the withholding-return flow. Each test creates its own activated tax agent
 * with a unique UTIN, downloads the template from the API, fills in rows, and uploads it with a
 * supporting document. It then checks the detail, summary, list and download routes. The helpers
 * chain AgentAsync, SheetAsync, and UploadAsync (which calls PostSheetAsync), and UploadAsync
 * returns the reference from the response's "data". Return parameters travel as JSON in a request
 * header, not in the body.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Application.Abstractions.Authentication;
using Application.Abstractions.Data;
using Domain.Application.Entities;
using Domain.Application.Entities.Users;
using Domain.Enums;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using NPOI.XSSF.UserModel;

namespace Backend.Tests;

[Collection(nameof(ApiCollection))]
public sealed class WithholdingReturnTests(ApiFactory factory)
{
    /// <summary>
    /// Three rows in template column order. In each, the last column equals the fifth times the
    /// sixth over 100: 500000 × 5 / 100 = 25000 and 200000 × 10 / 100 = 20000. Their total of 45000
    /// is what the summary test expects.
    /// </summary>
    private static readonly string[][] Lines =
    [
        ["Ade Supplies Ltd", "1234567-0001", "Supply of goods", "2024-03-05", "500000", "5", "25000"],
        ["Bola Consulting", "7654321-0001", "Consultancy", "2024-03-18", "200000", "10", "20000"],
        ["Chidi Farms", "", "Agricultural produce", "2024-03-20", "150000", "0", "0"]
    ];

    [Fact]
    public async Task Upload_of_the_template_files_its_rows_under_one_reference_that_detail_shows()
    {
        var (client, _, utin) = await AgentAsync();

        // Month 3, non-financial; the returned reference identifies all three filed rows.
        var reference = await UploadAsync(client, await SheetAsync(client, Lines), 3, false);

        // The detail route answers with a bare array, one element per sheet row, in sheet order.
        var detail = await client.PostAsJsonAsync("api/v1/get-withholding-return-detail", new { WhtTransReferenceNumber = reference });
        var lines = await detail.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal(3, lines.GetArrayLength());
        Assert.Equal(25000m, lines[0].GetProperty("whtAmount").GetDecimal());
        Assert.Equal("Consultancy", lines[1].GetProperty("transactionNature").GetString());
        // The supporting document is recorded against the agent's UTIN, the withholding return
        // type and the tax year, under the file name PostSheetAsync sends.
        using (var scope = factory.Services.CreateScope())
        {
            var docs = scope.ServiceProvider.GetRequiredService<IUnitOfWork>().Set<EmployerSupportDoc>();
            Assert.Equal("receipts.txt", (await docs.SingleAsync(x => x.TaxAgentUtin == utin && x.ReturnType == (int)ReturnTypes.Withholding && x.TaxYear == 2024)).FileName);
        }
        var unknown = await client.PostAsJsonAsync("api/v1/get-withholding-return-detail", new { WhtTransReferenceNumber = "WHT-unknown" });
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        // Renaming the third heading gives 400, with a message naming the expected "Nature of
        // Transaction" column.
        var badSheet = await SheetAsync(client, Lines, "Nature");
        var bad = await PostSheetAsync(client, badSheet, $$"""{"TaxYear":2024,"MonthId":3}""");
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
        Assert.Contains("Nature of Transaction", await bad.Content.ReadAsStringAsync());
        // Parameters without MonthId are rejected even with a valid sheet.
        var noMonth = await PostSheetAsync(client, await SheetAsync(client, Lines), $$"""{"TaxYear":2024,"PayerUtin":"{{utin}}"}""");
        Assert.Equal(HttpStatusCode.BadRequest, noMonth.StatusCode);
    }

    [Fact]
    public async Task Summary_and_returns_list_the_agents_uploads_with_totals()
    {
        var (client, _, utin) = await AgentAsync();
        // Month 4 with isFinancial true, which the summary request below filters on. Month 4 is
        // expected to come back as "April".
        var reference = await UploadAsync(client, await SheetAsync(client, Lines), 4, true);

        var summary = await (await client.PostAsJsonAsync("api/v1/get-with-holding-return-summary", new { taxYear = "2024", taxAgentUtin = utin, isFinancial = true }))
            .Content.ReadFromJsonAsync<JsonElement>();
        var returns = await (await client.PostAsJsonAsync("api/v1/get-withholding-returns", new { TaxYear = "2024" })).Content.ReadFromJsonAsync<JsonElement>();

        var line = Assert.Single(summary.EnumerateArray());
        Assert.Equal(reference, line.GetProperty("whtTransReferenceNumber").GetString());
        Assert.Equal(3, line.GetProperty("staffCount").GetInt32());
        Assert.Equal(45000m, line.GetProperty("totalWhtAmount").GetDecimal());
        Assert.Equal("April", line.GetProperty("monthName").GetString());
        Assert.Equal(reference, Assert.Single(returns.EnumerateArray()).GetProperty("whtTransReferenceNumber").GetString());
        // The returns list requires authentication.
        Assert.Equal(HttpStatusCode.Unauthorized, (await factory.CreateClient().PostAsJsonAsync("api/v1/get-withholding-returns", new { TaxYear = "2024" })).StatusCode);
    }

    /// <summary>
    /// Both agent and month are required, or the route answers 400. The upload filter keeps all
    /// three rows when true and none when false, and the tax-relief filter splits them 1 and 2.
    /// Each expected total of 3 also shows that the 2023 upload for the same month is excluded by
    /// taxYear.
    /// </summary>
    [Theory]
    [InlineData(true, true, null, null, HttpStatusCode.OK, 3)]
    [InlineData(false, true, null, null, HttpStatusCode.BadRequest, 0)]
    [InlineData(true, false, null, null, HttpStatusCode.BadRequest, 0)]
    [InlineData(true, true, true, null, HttpStatusCode.OK, 3)]
    [InlineData(true, true, false, null, HttpStatusCode.OK, 0)]
    [InlineData(true, true, null, true, HttpStatusCode.OK, 1)]
    [InlineData(true, true, null, false, HttpStatusCode.OK, 2)]
    public async Task Agent_month_list_answers_by_agent_month_and_filters(bool withAgent, bool withMonth, bool? fileUploaded, bool? taxRelief, HttpStatusCode status, int staffCount)
    {
        var (client, agentId, _) = await AgentAsync();
        await UploadAsync(client, await SheetAsync(client, Lines), 5, false);
        await UploadAsync(client, await SheetAsync(client, Lines), 5, false, 2023);

        var response = await client.PostAsJsonAsync("api/v1/get-WithHolding-return-list", new
        {
            taxYear = "2024",
            taxAgentId = withAgent ? agentId : (Guid?)null,
            monthId = withMonth ? 5 : (int?)null,
            FilterByFileUploaded = fileUploaded,
            FilterByTaxRelief = taxRelief
        });

        Assert.Equal(status, response.StatusCode);
        if (status == HttpStatusCode.OK)
        {
            var list = await response.Content.ReadFromJsonAsync<JsonElement>();
            Assert.Equal(staffCount, list.EnumerateArray().Sum(x => x.GetProperty("staffCount").GetInt32()));
        }
    }

    [Fact]
    public async Task Download_streams_back_the_uploaded_sheet()
    {
        var (client, _, _) = await AgentAsync();
        var sheet = await SheetAsync(client, Lines);
        var reference = await UploadAsync(client, sheet, 6, false);

        var response = await client.GetAsync($"api/v1/get-download-withholding-returns-submitted?id={reference}");
        var unknown = await client.GetAsync("api/v1/get-download-withholding-returns-submitted?id=WHT-unknown");

        // The download must match the uploaded workbook byte for byte. An unknown id gives 400
        // here, not the 404 the detail route gives.
        Assert.Equal(sheet, await response.Content.ReadAsByteArrayAsync());
        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
    }

    /// <summary>
    /// Creates the agent already activated with a PayerUtin, skipping the approval flow. The UTIN
    /// is "WHT8-" plus 11 hex digits, 16 characters in all. The user Id is parsed as a Guid for
    /// taxAgentId filters.
    /// </summary>
    private async Task<(HttpClient Client, Guid AgentId, string Utin)> AgentAsync()
    {
        var utin = $"WHT8-{Guid.NewGuid():N}"[..16];
        var user = new User { UserName = $"{utin}@agent.test", Email = $"{utin}@agent.test", FirstName = "Wht", LastName = "Agent", PayerUtin = utin, IsAccountActivated = true };
        using (var scope = factory.Services.CreateScope())
        {
            var users = scope.ServiceProvider.GetRequiredService<UserManager<User>>();
            Assert.True((await users.CreateAsync(user, "Agent@12345")).Succeeded);
            await users.AddToRoleAsync(user, Roles.TaxAgent);
        }

        return (await factory.SignedInClientAsync(user.Email, "Agent@12345"), Guid.Parse(user.Id), utin);
    }

    // The downloaded template with the given lines below its heading row.
    private static async Task<byte[]> SheetAsync(HttpClient client, string[][] lines, string thirdHeading = null)
    {
        // Starting from the server's own template keeps the heading row as the import expects. The
        // rows are then written from row 1 down, and thirdHeading overwrites cell (0, 2) to make a
        // bad header.
        var template = await client.GetAsync("api/v1/withholding-returns-templates");
        Assert.Equal(HttpStatusCode.OK, template.StatusCode);
        var workbook = new XSSFWorkbook(await template.Content.ReadAsStreamAsync());
        var sheet = workbook.GetSheetAt(0);
        if (thirdHeading is not null)
        {
            sheet.GetRow(0).GetCell(2).SetCellValue(thirdHeading);
        }

        for (var r = 0; r < lines.Length; r++)
        {
            var row = sheet.CreateRow(r + 1);
            for (var c = 0; c < lines[r].Length; c++)
            {
                row.CreateCell(c).SetCellValue(lines[r][c]);
            }
        }

        using var stream = new MemoryStream();
        workbook.Write(stream);
        return stream.ToArray();
    }

    private static async Task<HttpResponseMessage> PostSheetAsync(HttpClient client, byte[] sheet, string parameters)
    {
        // Sends the sheet as part "file" and a small text file as part "doc" named receipts.txt.
        // The return parameters go in the selectedReturnParameters header.
        using var request = new HttpRequestMessage(HttpMethod.Post, "api/v1/import-with-holding-return")
        {
            Content = new MultipartFormDataContent { { new ByteArrayContent(sheet), "file", "withholding.xlsx" }, { new ByteArrayContent("receipts"u8.ToArray()), "doc", "receipts.txt" } }
        };
        request.Headers.Add("selectedReturnParameters", parameters);
        return await client.SendAsync(request);
    }

    private static async Task<string> UploadAsync(HttpClient client, byte[] sheet, int month, bool isFinancial, int year = 2024)
    {
        // The $$ raw string keeps single braces literal. The boolean is written by hand because
        // bool.ToString gives "True", which is not valid JSON. Month 4, financial, gives
        // {"TaxYear":2024,"MonthId":4,"IsFinancial":true}.
        var response = await PostSheetAsync(client, sheet, $$"""{"TaxYear":{{year}},"MonthId":{{month}},"IsFinancial":{{(isFinancial ? "true" : "false")}}}""");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("data").GetString();
    }
}
