/*
 * Integration tests for the personal income-tax assessment routes and the views and dashboards
 * that read stored returns. FileAsync posts a return with a fixed pension of 100,000, asserts OK
 * and unwraps the GenerateInvoiceResponse. AddAsync seeds mixed entity rows straight through
 * ApplicationDbContext, and DataAsync asserts OK and returns the body's data element. Payer UTINs
 * carry an H9- prefix and differ per case, so rows from other tests in the shared database do not
 * match.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Application.Helper;
using Application.Models;
using Application.Models.DashboardDtos;
using Domain.Application.Entities;
using Domain.Application.Entities.DirectAssessments;
using Domain.Application.Entities.Users;
using Domain.Enums;
using Infrastructure.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Backend.Tests;

[Collection(nameof(ApiCollection))]
public sealed class AssessmentTests(ApiFactory factory)
{
    private const string Direct = "api/v1/process-direct-tax-payer-income-tax-returns";
    private const string Dual = "api/v1/process-tax-payer-dual-income-tax-returns";

    private async Task<GenerateInvoiceResponse> FileAsync(HttpClient client, string route, string payerUtin, string taxYear, decimal gross, decimal other = 0, decimal deducted = 0)
    {
        // Every filing claims the same 100,000 pension, which is why the expected amounts call
        // PersonalIncomeTax.Compute with 100,000 as the second argument.
        var response = await client.PostAsJsonAsync(route, new { payerUtin, taxYear, grossIncome = gross, otherTaxableIncome = other, taxDeducted = deducted, pension = 100_000m });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<Response<GenerateInvoiceResponse>>()).Data;
    }

    private async Task AddAsync(params object[] rows)
    {
        using var scope = factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
        db.AddRange(rows);
        await db.SaveChangesAsync();
    }

    private static async Task<JsonElement> DataAsync(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("data");
    }

    [Fact]
    public async Task Direct_return_is_assessed_by_the_tax_rule_and_stored_with_its_payment_code()
    {
        var client = await factory.SignedInClientAsync();

        var invoice = await FileAsync(client, Direct, "H9-D1", "2030", 3_000_000m, 500_000m, deducted: 50_000m);

        // The direct route taxes gross plus other income (3,000,000 + 500,000) and is expected to
        // charge the full computed tax. The 50,000 already deducted does not reduce it.
        Assert.Equal(PersonalIncomeTax.Compute(3_500_000m, 100_000m).TaxPayable, invoice.Amount);
        using var scope = factory.Services.CreateScope();
        var stored = await scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().Set<DirectAssessment>().SingleAsync(x => x.AssessmentNumber == invoice.AssessmentNumber);
        Assert.NotEmpty(invoice.PaymentCode);
        Assert.Equal((invoice.PaymentCode, "H9-D1", invoice.Amount), (stored.PaymentCode, stored.PayerUtin, stored.Amount));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(150_000)]
    [InlineData(9_000_000)]
    public async Task Dual_return_credits_the_tax_already_deducted_down_to_nothing(decimal deducted)
    {
        var client = await factory.SignedInClientAsync();

        // The payer UTIN includes the deducted amount so each case files for its own payer.
        var invoice = await FileAsync(client, Dual, $"H9-C{deducted}", "2030", 4_000_000m, 1_000_000m, deducted);

        // The dual route subtracts the deducted tax and floors the result at zero. 9,000,000 is
        // expected to exceed the tax on 5,000,000, so that case gives 0.
        Assert.Equal(Math.Max(0m, PersonalIncomeTax.Compute(5_000_000m, 100_000m).TaxPayable - deducted), invoice.Amount);
    }

    [Theory]
    [InlineData("", "2030", 1000)]
    [InlineData("H9-E1", "year", 1000)]
    [InlineData("H9-E1", "2030", -1)]
    public async Task Return_with_a_mistake_is_refused(string payerUtin, string taxYear, decimal gross)
    {
        var client = await factory.SignedInClientAsync();

        var response = await client.PostAsJsonAsync(Dual, new { payerUtin, taxYear, grossIncome = gross });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }

    [Fact]
    public async Task Assessment_views_read_the_stored_assessments_and_returns()
    {
        var client = await factory.SignedInClientAsync();
        // The seeded annual line ties staff H9-S1 to agent H9-AG. The seeded user ties reference
        // H9-REF to payer H9-S2, whose two direct filings follow.
        await AddAsync(new EmployerAnnualReturns { TaxAgentUtin = "H9-AG", TaxPayerUtin = "H9-S1", TaxYear = 2031, UploadMode = "Upload", ReturnType = (int)ReturnTypes.Annual, TotalIncome = 4_000_000m },
            new User { UserName = "h9-objector", TaxPayerReferenceNo = "H9-REF", PayerUtin = "H9-S2" });
        var staff = await FileAsync(client, Dual, "H9-S1", "2031", 4_000_000m, 600_000m, 300_000m);
        var first = await FileAsync(client, Direct, "H9-S2", "2031", 2_000_000m);
        // A second direct filing for the same payer and year is expected to show up as the
        // revision of the first in the objections view.
        var revised = await FileAsync(client, Direct, "H9-S2", "2031", 2_500_000m);

        var ofAgent = await DataAsync(await client.PostAsJsonAsync("api/v1/assessments/get-assessments", new { taxAgentUtin = "H9-AG", taxYear = "2031" }));
        var paye = await DataAsync(await client.PostAsJsonAsync("api/v1/assessments/get-assessments", new { taxYear = "2031", isFilterPayeOnly = true }));
        var objections = await DataAsync(await client.GetAsync("api/v1/get-assessment-filed-objections?taxPayerRefNo=H9-REF"));
        var income = await DataAsync(await client.GetAsync("api/v1/get-income-source/classify?taxYear=2031&incomeClassifyId=H9-S1"));

        // The agent filter finds only the dual assessment of its staff member. The PAYE-only list
        // holds H9-S1 but not the directly assessed H9-S2.
        Assert.Equal([staff.AssessmentNumber], ofAgent.EnumerateArray().Select(x => x.GetProperty("assessmentNumber").GetString()));
        Assert.Contains(paye.EnumerateArray(), x => x.GetProperty("payerUtin").GetString() == "H9-S1");
        Assert.DoesNotContain(paye.EnumerateArray(), x => x.GetProperty("payerUtin").GetString() == "H9-S2");
        var objection = Assert.Single(objections.EnumerateArray());
        // The single objection pairs the revised assessment with the first one and that first
        // one's amount.
        Assert.Equal((revised.AssessmentNumber, first.AssessmentNumber, first.Amount), (objection.GetProperty("assessmentNumber").GetString(),
            objection.GetProperty("previousAssessment").GetString(), objection.GetProperty("previousAmount").GetDecimal()));
        Assert.Equal("Dual", income.GetProperty("classification").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("api/v1/get-assessment-filed-objections?taxPayerRefNo=H9-NONE")).StatusCode);
    }

    [Theory]
    [InlineData(2032, true)]
    [InlineData(2033, false)]
    public async Task Filing_status_tells_whether_the_year_has_a_return(int year, bool filed)
    {
        var client = await factory.SignedInClientAsync();
        // The return is always filed for 2032. Only the year asked about changes, so 2032 reports
        // filed with its assessment number and 2033 reports not filed with a null number.
        var invoice = await FileAsync(client, Direct, $"H9-F{year}", "2032", 1_500_000m);

        var status = await DataAsync(await client.GetAsync($"api/v1/get-tax-filing-info-status?payerUtin=H9-F{year}&assessmentYear={year}"));

        Assert.Equal(filed, status.GetProperty("isFiled").GetBoolean());
        Assert.Equal(filed ? invoice.AssessmentNumber : null, status.GetProperty("assessmentNumber").GetString());
    }

    [Fact]
    public async Task Dashboards_count_and_total_the_payers_returns_by_kind_and_year()
    {
        var client = await factory.SignedInClientAsync();
        var uploaded = DateTime.UtcNow;
        // The user row maps agent reference H9-AREF to UTIN H9-DA for the complete-dashboard
        // route. W1 appears twice, and W3 is soft-deleted.
        await AddAsync(new User { UserName = "h9-agent", TaxAgentReferenceNo = "H9-AREF", PayerUtin = "H9-DA" },
            new EmployerReturns { TaxAgentUtin = "H9-DA", TaxYear = 2034 },
            new EmployerAnnualReturns { TaxAgentUtin = "H9-DA", TaxYear = 2034, UploadMode = "Upload", ReturnType = (int)ReturnTypes.Annual, TaxRemitted = 300m },
            new EmployerFormAReturns { TaxAgentUtin = "H9-DA", Year = "2034", CreatedAt = uploaded, TaxPayable = 10m },
            new EmployerFormAReturns { TaxAgentUtin = "H9-DA", Year = "2034", CreatedAt = uploaded, TaxPayable = 20m },
            new EmployerMonthlyReturns { TaxAgentUtin = "H9-DA", TaxYear = 2035, TotalTaxDeducted = 5m },
            new WithholdingReturn { TaxAgentUtin = "H9-DA", TaxYear = "2035", WhtTransReferenceNumber = "H9-W1", WhtAmount = 7m },
            new WithholdingReturn { TaxAgentUtin = "H9-DA", TaxYear = "2035", WhtTransReferenceNumber = "H9-W1", WhtAmount = 3m },
            new WithholdingReturn { TaxAgentUtin = "H9-DA", TaxYear = "2035", WhtTransReferenceNumber = "H9-W2", WhtAmount = 1m },
            new WithholdingReturn { TaxAgentUtin = "H9-DA", TaxYear = "2035", WhtTransReferenceNumber = "H9-W3", WhtAmount = 9m, IsDeleted = true });

        var stats = await (await client.PostAsJsonAsync("api/v1/dashboards/get-dashboard-stats", new { payerUtin = "H9-DA" })).Content.ReadFromJsonAsync<DashboardResponseDto>();
        var complete = await DataAsync(await client.GetAsync("api/v1/dashboards/get-complete-dashboard-stats?taxAgentRefNumber=H9-AREF"));

        // Form A counts one return for its two rows, which share a year and upload time.
        // Withholding counts 2, for the distinct live references W1 and W2. 311 is the annual
        // line's 300 plus the live withholding amounts 7 + 3 + 1.
        Assert.Equal((1, 1, 1, 2, 311m), (stats.AnnualReturnCount, stats.FormAReturnCount, stats.MonthlyReturnCount, stats.WithholdingReturnCount, stats.TotalTaxRemitted));
        // Rows are expected newest year first, then by return type name. Totals are monthly 5,
        // withholding 11, annual 300 and Form A 10 + 20 = 30, formatted without trailing zeros.
        Assert.Equal(["2035 Monthly 1 5", "2035 Withholding 2 11", "2034 Annual 1 300", "2034 FormAReturns 1 30"],
            complete.GetProperty("returns").EnumerateArray().Select(x => $"{x.GetProperty("taxYear")} {x.GetProperty("returnType")} {x.GetProperty("count")} {x.GetProperty("totalTax").GetDecimal():0.##}"));
    }
}
