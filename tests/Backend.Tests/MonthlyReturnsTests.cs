/*
 * Tests the monthly return import and the reads built on a filed month. Filed signs in, uploads a
 * two-staff March sheet under a fresh payer identifier at stage 2, and returns the client,
 * identifier and new return id that the other tests query. Expected tax comes from Payable, which
 * annualises the monthly figures and runs PersonalIncomeTax.Compute. The Staff table fixes the
 * totals the tests expect: 650,000 income and 68,000 tax deducted.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Application.Helper;
using NPOI.XSSF.UserModel;

namespace Backend.Tests;

[Collection(nameof(ApiCollection))]
public sealed class MonthlyReturnsTests(ApiFactory factory)
{
    private const int Year = 2031;
    private static readonly string[] Headings = ["ClassOfEmployee", "Surname", "Othernames", "StaffId", "TaxPayerUtin", "Designation", "StaffLocation", "SubsidiaryCompany", "TotalMonthIncome", "TotalDeductions", "TaxDeducted"];
    /// <summary>
    /// Incomes 500,000 + 150,000 = 650,000; tax deducted 60,000 + 8,000 = 68,000; the deduction
    /// columns hold 40,000 and 10,000.
    /// </summary>
    private static readonly string[][] Staff = [["A", "Okafor", "Ada", "S1", "T1", "D", "L", "H", "500000", "40000", "60000"], ["B", "Bello", "Musa", "S2", "T2", "D", "L", "H", "150000", "10000", "8000"]];

    /// <summary>
    /// Multiplies the month's income and deductions by 12 before computing, and passes 1 as the
    /// last argument. For the first staff row that is Compute(6,000,000, 480,000, 1).
    /// </summary>
    private static decimal Payable(decimal income, decimal deductions) => PersonalIncomeTax.Compute(income * 12, deductions * 12, 1).TaxPayable;
    /// <summary>
    /// The two staff rows' computed tax added together, which the summaries must report as the
    /// month's tax.
    /// </summary>
    private static readonly decimal MonthTax = Payable(500000, 40000) + Payable(150000, 10000);

    private static byte[] Sheet(string[] headings, string[][] rows)
    {
        var workbook = new XSSFWorkbook();
        var sheet = workbook.CreateSheet();
        foreach (var (cells, r) in rows.Prepend(headings).Select((cells, r) => (cells, r)))
        {
            var row = sheet.CreateRow(r);
            // Every cell, figures included, is written as a text cell.
            for (var c = 0; c < cells.Length; c++) row.CreateCell(c).SetCellValue(cells[c]);
        }
        using var stream = new MemoryStream();
        workbook.Write(stream);
        return stream.ToArray();
    }

    /// <summary>
    /// Defaults to March and stage 2. monthId is nullable so that an upload without a month can be
    /// tested.
    /// </summary>
    private static async Task<HttpResponseMessage> Upload(HttpClient client, byte[] sheet, string utin, int? monthId = 3, int stage = 2)
    {
        var form = new MultipartFormDataContent { { new ByteArrayContent(sheet), "file", "march.xlsx" } };
        var request = new HttpRequestMessage(HttpMethod.Post, "api/v1/import-monthly-return") { Content = form };
        request.Headers.Add("selectedReturnParameters", JsonSerializer.Serialize(new { TaxYear = Year, PayerUtin = utin, MonthId = monthId, ProcessingStage = stage }));
        return await client.SendAsync(request);
    }

    private async Task<(HttpClient Client, string Utin, long Id)> Filed()
    {
        var client = await factory.SignedInClientAsync();
        // A fresh "MR" identifier, so the return filed here cannot clash with another test's
        // filing for the same year and month.
        var utin = "MR" + Guid.NewGuid().ToString("N")[..10];
        var response = await Upload(client, Sheet(Headings, Staff), utin);
        response.EnsureSuccessStatusCode();
        // The new return's id is read as a decimal from data.employerMonthlyReturnsId and then
        // narrowed to long.
        return (client, utin, (long)D((await Json(response)).GetProperty("data"), "employerMonthlyReturnsId"));
    }

    private static decimal D(JsonElement e, string name) => e.GetProperty(name).GetDecimal();

    private static string S(JsonElement e, string name) => e.GetProperty(name).ToString();

    /// <summary>
    /// Unlike Post, this does not check the status code, so callers can read error bodies too.
    /// </summary>
    private static async Task<JsonElement> Json(HttpResponseMessage response) => await response.Content.ReadFromJsonAsync<JsonElement>();

    private static async Task<JsonElement> Post(HttpClient client, string route, object body)
    {
        var response = await client.PostAsJsonAsync($"api/v1/{route}", body);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await Json(response);
    }

    [Fact]
    public async Task Upload_files_the_month_with_tax_by_the_one_rule_once()
    {
        var (client, utin, _) = await Filed();
        // The first row of the downloaded template must hold exactly the headings, in order.
        var template = new XSSFWorkbook(await client.GetStreamAsync("api/v1/monthly-returns-templates")).GetSheetAt(0).GetRow(0);
        Assert.Equal(Headings, template.Cells.Select(c => c.StringCellValue));

        var data = (await Post(client, "get-summary-of-month-schedule-by-month", new { taxAgentUtin = utin, selectedMonth = "March" })).GetProperty("data");
        Assert.Equal((2m, 650000m, 68000m, MonthTax), (D(data, "staffCount"), D(data, "totalIncome"), D(data, "totalTaxDeducted"), D(data, "taxComputed")));
        // Uploading the same payer, year and month again must answer Conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await Upload(client, Sheet(Headings, Staff), utin)).StatusCode);
    }

    [Theory]
    [InlineData("TaxDeducted", "", 3, "500000", "Missing column heading 'TaxDeducted'")]
    [InlineData("Surname", "Lastname", 3, "500000", "Invalid column heading 'Lastname'")]
    [InlineData(null, null, null, "500000", "MonthId")]
    [InlineData(null, null, 13, "500000", "MonthId")]
    [InlineData(null, null, 3, "lots", "Row 2: TotalMonthIncome")]
    public async Task Upload_refuses_bad_headings_months_and_figures(string heading, string replacement, int? monthId, string income, string expected)
    {
        var client = await factory.SignedInClientAsync();
        // An empty replacement makes the heading missing; a null heading matches nothing and
        // leaves the headings unchanged.
        var headings = Headings.Select(h => h == heading ? replacement : h).ToArray();
        // One data row made of the first staff's identity cells, the given income and zero
        // deductions and tax.
        var response = await Upload(client, Sheet(headings, [[.. Staff[0][..8], income, "0", "0"]]), "MRBAD", monthId);

        // A missing month and month 13 are both refused with MonthId in the message. A non-numeric
        // income is reported as Row 2, the first row under the headings.
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains(expected, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Stage_one_only_stages_the_rows()
    {
        var client = await factory.SignedInClientAsync();
        var response = await Upload(client, Sheet(Headings, Staff), "MRSTAGED01", stage: 1);

        // Stage 1 answers with a 32-character data string and files nothing, so the fixed
        // identifier never appears in the returns list.
        Assert.Equal(32, S(await Json(response), "data").Length);
        var returns = await Post(client, "get-monthly-returns", new { taxYear = $"{Year}" });
        Assert.DoesNotContain(returns.EnumerateArray(), r => S(r, "taxAgentUtin") == "MRSTAGED01");
    }

    [Fact]
    public async Task Lists_show_the_filed_month()
    {
        var (client, utin, id) = await Filed();

        // Other tests file for the same year, so the row is picked out by this test's identifier.
        var all = (await Post(client, "get-monthly-returns", new { taxYear = $"{Year}" })).EnumerateArray().Single(r => S(r, "taxAgentUtin") == utin);
        // totalAmountFormated is the tax deducted, 68,000, formatted with thousands separators and
        // two decimals.
        Assert.Equal((id, "March", 2m, "68,000.00"), ((long)D(all, "id"), S(all, "monthName"), D(all, "staffCount"), S(all, "totalAmountFormated")));
        var summary = (await Post(client, "get-monthly-return-summary", new { TaxYear = Year, TaxAgentUtin = utin })).EnumerateArray().Single();
        Assert.Equal((id, 68000m), ((long)D(summary, "id"), D(summary, "totalAmount")));
        // The month name is sent in lower case here and is still expected to match March.
        var analysis = (await Post(client, "get-display-monthly-return-analysis-list", new { taxYear = $"{Year}", selectedMonth = "march" })).EnumerateArray().Single(r => S(r, "taxAgentUtin") == utin);
        Assert.Equal(MonthTax.ToString("N", CultureInfo.InvariantCulture), S(analysis, "totalFormAMonthTaxComputedFormated"));
        // This route takes the month as the number "3", not its name.
        var lines = await Post(client, "get-display-monthly-return-details-list", new { selectedMonth = "3", taxAgentUtin = utin });
        // Lines come back in sheet order, S1 before S2.
        Assert.Equal(new[] { "S1", "S2" }, lines.EnumerateArray().Select(l => S(l, "staffId")));
    }

    [Fact]
    public async Task Details_give_each_line_its_tax_and_an_unknown_id_is_not_found()
    {
        var (client, utin, id) = await Filed();

        var byId = await Post(client, "get-monthly-returns-details", new { EmployerReturnsId = id });
        var byMonth = await Post(client, "get-monthly-returns-details", new { TaxYear = Year, Month = "March", TaxAgentUtin = utin });
        // Looking up by id and by year, month and payer must give identical JSON.
        Assert.Equal(byId.ToString(), byMonth.ToString());
        var line = byId.GetProperty("details")[0];
        // netTax is the computed tax minus the 60,000 tax deducted on the sheet.
        Assert.Equal((Payable(500000, 40000), Payable(500000, 40000) - 60000), (D(line, "taxPayable"), D(line, "netTax")));
        // An id 100,000 past the one just filed is expected not to exist, and the lookup answers
        // NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("api/v1/get-monthly-returns-details", new { EmployerReturnsId = id + 100000 })).StatusCode);
    }

    [Theory]
    [InlineData("March", HttpStatusCode.OK)]
    [InlineData("April", HttpStatusCode.NotFound)]
    [InlineData("Smarch", HttpStatusCode.BadRequest)]
    public async Task Schedule_analysis_sums_the_month(string month, HttpStatusCode expected)
    {
        var (client, utin, _) = await Filed();

        var response = await client.PostAsJsonAsync("api/v1/get-monthly-schedule-analysis", new { TaxAgentUtin = utin, TaxYear = Year, SelectedMonth = month });
        // March was filed and answers OK; April was not filed and answers NotFound; "Smarch" is
        // not a month name and answers BadRequest.
        Assert.Equal(expected, response.StatusCode);
        if (expected != HttpStatusCode.OK) return;
        var figures = await Json(response);
        // totalNetTax is the month's computed tax minus the 68,000 already deducted.
        Assert.Equal((2m, 650000m, 68000m, MonthTax, MonthTax - 68000),
            (D(figures, "staffCount"), D(figures, "totalIncome"), D(figures, "totalTaxDeducted"), D(figures, "totalTaxPayable"), D(figures, "totalNetTax")));
    }

    [Fact]
    public async Task Download_returns_the_uploaded_sheet()
    {
        var (client, _, id) = await Filed();

        var response = await client.GetAsync($"api/v1/get-download-annual-monthly-returns-submitted?id={id}");
        Assert.Equal("march.xlsx", response.Content.Headers.ContentDisposition?.FileName);
        // Row 1, cell 1 is the first staff member's surname, so the sheet's content comes back
        // along with its file name.
        Assert.Equal("Okafor", new XSSFWorkbook(await response.Content.ReadAsStreamAsync()).GetSheetAt(0).GetRow(1).GetCell(1).StringCellValue);
        // An id of 0 is refused with BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("api/v1/get-download-annual-monthly-returns-submitted?id=0")).StatusCode);
    }
}
