/*
 * Integration tests that drive the API through ApiFactory's HTTP clients. They read results from
 * JSON bodies, from mails the app saves as .eml files in the factory's mail folder, and directly
 * from the database. Each test registers its own users with random emails, so tests that share the
 * database do not collide.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Domain.Application.Entities.Permissions;
using Infrastructure.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Backend.Tests;

/// <summary>
/// Tests in the same xUnit collection share one ApiFactory instance and run one after another.
/// </summary>
[Collection(nameof(ApiCollection))]
public sealed class AccountTests(ApiFactory factory)
{
    /// <summary>
    /// Every route is posted as JSON under the api/v1/ prefix.
    /// </summary>
    private static Task<HttpResponseMessage> Post(HttpClient client, string route, object body) => client.PostAsJsonAsync($"api/v1/{route}", body);

    /// <summary>
    /// The status code is not checked, so an error response body is parsed as well.
    /// </summary>
    private static async Task<JsonElement> Json(Task<HttpResponseMessage> response) => JsonDocument.Parse(await (await response).Content.ReadAsStringAsync()).RootElement;

    private async Task<JsonElement> Profile(string email, string password) => (await Json(factory.LoginAsync(email, password))).GetProperty("data").GetProperty("user");

    /// <summary>
    /// The admin client registers a payer with a random email. The register response is the new id
    /// as a JSON string, and the server-assigned payerUtin is read back from the user record.
    /// </summary>
    private static async Task<(string Id, string Email, string Utin)> RegisterAsync(HttpClient admin)
    {
        var email = $"{Guid.NewGuid():N}@accounts.test";
        var id = (await Json(Post(admin, "users/register", new { email, firstName = "Ada", lastName = "Obi", password = "Payer@123" }))).GetString();
        var user = await Json(admin.GetAsync($"api/v1/users/get-user-by-userId?userId={id}"));
        return (id, email, user.GetProperty("payerUtin").GetString());
    }

    // Mails are quoted-printable: join the soft line breaks, then read the value after the label.
    private string Mailed(string email, string label)
    {
        // The newest mail addressed to the email is used; Last throws when there is none, which
        // fails the test.
        var file = Directory.GetFiles(factory.MailFolder, "*.eml").Where(f => File.ReadAllText(f).Contains($"To: {email}")).OrderBy(File.GetLastWriteTimeUtc).Last();
        // "=0D=0A" is an encoded line break and is turned back into a newline. The captured value
        // runs to the first whitespace or '=', so "Password: Abc@12" gives "Abc@12".
        return Regex.Match(File.ReadAllText(file).Replace("=\r\n", "").Replace("=0D=0A", "\n"), $"{label}\\s*([^\\s=]+)").Groups[1].Value;
    }

    /// <summary>
    /// A fresh scope per call gives a new context, which sees the data committed by the API and is
    /// disposed afterward.
    /// </summary>
    private T Db<T>(Func<ApplicationDbContext, T> work)
    {
        using var scope = factory.Services.CreateScope();
        return work(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>());
    }

    [Fact]
    public async Task Register_gives_a_payer_that_signs_in_and_refuses_a_used_email()
    {
        var admin = await factory.SignedInClientAsync();
        var (_, email, utin) = await RegisterAsync(admin);

        // A self-registered account gets the Individual role and a UTIN, and registering the same
        // email again gives 409 Conflict.
        Assert.Equal("Individual", (await Profile(email, "Payer@123")).GetProperty("roleName").GetString());
        Assert.False(string.IsNullOrEmpty(utin));
        Assert.Equal(HttpStatusCode.Conflict, (await Post(admin, "users/register", new { email, password = "Payer@123" })).StatusCode);
    }

    [Fact]
    public async Task Created_admin_signs_in_with_mailed_password_and_must_change_it()
    {
        var email = $"{Guid.NewGuid():N}@office.test";
        (await Post(await factory.SignedInClientAsync(), "create-admin", new { email, firstName = "Bola", userName = email })).EnsureSuccessStatusCode();
        // The generated password is known only from the mail.
        var password = Mailed(email, "Password:");

        // mustChangePassword is set after creation and cleared once the password is changed; a
        // wrong current password is rejected with 400.
        Assert.True((await Profile(email, password)).GetProperty("mustChangePassword").GetBoolean());
        var client = await factory.SignedInClientAsync(email, password);
        Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "users/change-password", new { currentPassword = "Wrong@123", newPassword = "Bola@2026" })).StatusCode);
        (await Post(client, "users/change-password", new { currentPassword = password, newPassword = "Bola@2026" })).EnsureSuccessStatusCode();
        Assert.False((await Profile(email, "Bola@2026")).GetProperty("mustChangePassword").GetBoolean());
    }

    [Fact]
    public async Task Mailed_recovery_token_resets_the_password_once()
    {
        var anonymous = factory.CreateClient();
        var (_, email, _) = await RegisterAsync(await factory.SignedInClientAsync());
        // An unknown email gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await Post(anonymous, "users/password-recover", new { email = "nobody@accounts.test" })).StatusCode);

        (await Post(anonymous, "users/password-recover", new { email })).EnsureSuccessStatusCode();
        var token = Mailed(email, "Verification token:");
        // Replacing the token's last four characters must give a token that is rejected.
        var wrong = await Post(anonymous, "users/reset-password", new { verificationToken = token[..^4] + "AAAA", newPassword = "Ada@New2026" });
        Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
        var reset = await Json(Post(anonymous, "users/reset-password", new { verificationToken = token, newPassword = "Ada@New2026" }));
        Assert.Equal(email, reset.GetProperty("data").GetString());
        // A token that has already been used is refused even with a different new password, and
        // only the first new password signs in.
        var reused = await Post(anonymous, "users/reset-password", new { verificationToken = token, newPassword = "Ada@Other2026" });
        Assert.Equal(HttpStatusCode.BadRequest, reused.StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await factory.LoginAsync(email, "Ada@New2026")).StatusCode);
    }

    [Fact]
    public async Task Each_secret_route_stores_and_mails_a_new_key_for_the_payer()
    {
        var anonymous = factory.CreateClient();
        var (_, email, utin) = await RegisterAsync(await factory.SignedInClientAsync());
        var keys = new List<string>();
        // Both routes are anonymous and take only the payer's UTIN. Each stores a new SecretKey
        // and mails it after the text "<utin> is:". The two keys must differ, and an unknown UTIN
        // gives 404.
        foreach (var route in new[] { "users/get-password", "users/generate-client-secret-key" })
        {
            (await Post(anonymous, route, new { payerUtin = utin })).EnsureSuccessStatusCode();
            keys.Add(Mailed(email, $"{utin} is:"));
            Assert.Equal(keys[^1], Db(db => db.Users.Single(u => u.Email == email).SecretKey));
        }

        Assert.NotEqual(keys[0], keys[1]);
        Assert.Equal(HttpStatusCode.NotFound, (await Post(anonymous, "users/get-password", new { payerUtin = "no-such-utin" })).StatusCode);
    }

    [Fact]
    public async Task User_lists_by_id_profile_updates_and_picture_read_the_stored_accounts()
    {
        var admin = await factory.SignedInClientAsync();
        var (id, email, utin) = await RegisterAsync(admin);

        // The filter is a grid-style [field, operator, value] triple, so this user should be the
        // first row returned.
        var all = await Json(Post(admin, "users/get-all-users", new { loadOptions = new { filter = new[] { "email", "=", email }, take = 10 } }));
        Assert.Equal(id, all.GetProperty("data")[0].GetProperty("id").GetString());
        Assert.Contains(email, (await Json(Post(admin, "users/get-all-users", new { }))).GetProperty("data").EnumerateArray().Select(u => u.GetProperty("email").GetString()));
        // The self-service list holds registered payers but not the admin account.
        var payers = (await Json(Post(admin, "users/get-all-self-service-users", new { }))).EnumerateArray().Select(u => u.GetProperty("email").GetString()).ToList();
        Assert.Contains(email, payers);
        Assert.DoesNotContain(ApiFactory.AdminEmail, payers);

        (await Post(admin, "users/update-view-payer-info", new { payerUtin = utin, firstName = "Adaeze", phoneNumber = "0809" })).EnsureSuccessStatusCode();
        (await Post(admin, "users/update-financial-institution", new { payerUtin = utin, isFinancialInstitution = true })).EnsureSuccessStatusCode();
        var user = await Json(admin.GetAsync($"api/v1/users/get-user-by-userId?userId={id}"));
        // The first name and phone number come from the update, while the last name keeps its
        // registered value.
        Assert.Equal("Adaeze Obi 0809", $"{user.GetProperty("firstName")} {user.GetProperty("lastName")} {user.GetProperty("phoneNumber")}");
        Assert.True(Db(db => db.Users.Single(u => u.Id == id).IsFinancialInstitution));
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/v1/users/get-user-by-userId?userId={Guid.NewGuid()}")).StatusCode);

        // ExecuteUpdate writes straight to the table. Giving the reference number an extra R shows
        // that the picture lookup uses TaxPayerReferenceNo, since the bare UTIN then returns 404.
        Db(db => db.Users.Where(u => u.Id == id).ExecuteUpdate(s => s.SetProperty(u => u.TaxPayerReferenceNo, utin + "R").SetProperty(u => u.ProfilePicture, "pic.png")));
        Assert.Equal("pic.png", (await Json(admin.PostAsync($"api/v1/get-self-service-picture?taxPayerRefNo={utin}R", null))).GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PostAsync($"api/v1/get-self-service-picture?taxPayerRefNo={utin}", null)).StatusCode);
    }

    [Fact]
    public async Task Permission_menu_nests_active_rows_of_the_users_roles_in_route_and_login()
    {
        // A random code keeps rows left by earlier runs against the same database from matching.
        var code = $"T{Random.Shared.Next(100_000, 999_999)}";
        var adminId = Db(db =>
        {
            var roleId = db.Roles.Single(r => r.Name == "Admin").Id;
            // The int? cast makes Max over an empty table null, so ids start at 1; otherwise they
            // continue after the largest existing id.
            var nextId = (db.Set<Permission>().Max(p => (int?)p.PermissionId) ?? 0) + 1;
            Permission Row(int n, string c, string parent, bool active) =>
                new() { PermissionId = nextId + n, PermissionCode = c, PermissionName = c, ParentPermissionCode = parent, InstitutionCode = "TAX", RoleId = roleId, IsActive = active };
            // Adds a top-level row (parent "0") with one active and one inactive child, all for
            // the Admin role.
            db.Set<Permission>().AddRange(Row(0, code, "0", true), Row(1, code + "-A", code, true), Row(2, code + "-X", code, false));
            db.SaveChanges();
            return db.Users.Single(u => u.Email == ApiFactory.AdminEmail).Id;
        });

        var menu = await Json((await factory.SignedInClientAsync()).GetAsync($"api/v1/users/get-user-permissions?userId={adminId}"));
        var login = (await Json(factory.LoginAsync(ApiFactory.AdminEmail, ApiFactory.AdminPassword))).GetProperty("data").GetProperty("permissions");
        // Both the permission route and the login response must nest only the active child under
        // the parent.
        foreach (var list in new[] { menu, login })
        {
            var entry = list.EnumerateArray().Single(m => m.GetProperty("permissionCode").GetString() == code);
            Assert.Equal(new[] { code + "-A" }, entry.GetProperty("children").EnumerateArray().Select(c => c.GetProperty("permissionCode").GetString()));
        }
    }

    [Theory]
    // 3.6M gross, relief 920,000 + 290,000, taxable 2,390,000, tax 389,900, half a year.
    [InlineData(3_000_000, 600_000, 290_000, 6, 194_950)]
    // Taxable 7,800,000 reaches the 24% band: 560,000 + 1,104,000.
    [InlineData(10_000_000, 0, 0, 12, 1_664_000)]
    // Banded tax of 2,800 on 40,000 is below 1% of gross.
    [InlineData(300_000, 0, 0, 12, 3_000)]
    public async Task Tax_calculator_applies_relief_bands_minimum_and_months(decimal gross, decimal other, decimal pension, int months, decimal payable)
    {
        // otherTaxableIncome adds to gross, as the first case's 3.6M shows, and noOfMonths
        // prorates the yearly tax: 389,900 × 6 / 12 = 194,950.
        var body = new { grossIncome = gross, otherTaxableIncome = other, noOfMonths = months, pension };

        var result = await Json(Post(await factory.SignedInClientAsync(), "computetax/compute-direct-assessment-tax", body));

        // The decimal must match exactly, so any difference in rounding fails the test.
        Assert.Equal(payable, result.GetProperty("data").GetProperty("taxPayable").GetDecimal());
    }
}
