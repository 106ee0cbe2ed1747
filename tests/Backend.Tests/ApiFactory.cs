/*
 * A web application factory that hosts the API in memory for the tests, with its database file,
 * mail pickup directory and upload folder all placed in one new temporary directory. ApiCollection
 * makes it a collection fixture, so every test class in that collection shares one instance and so
 * one set of stored data. SignedInClientAsync logs in and returns a client that sends the issued
 * token as a bearer header.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Backend.Tests;

public sealed class ApiFactory : WebApplicationFactory<Program>
{
    public const string AdminEmail = "admin@tax.local";
    public const string AdminPassword = "Admin@12345";

    /// <summary>
    /// Created once per factory instance, so each run starts with an empty folder tree.
    /// </summary>
    public string Folder { get; } = Directory.CreateTempSubdirectory("backend-tests").FullName;

    public string MailFolder => Path.Combine(Folder, "mail");

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // Pointing the connection string at a file in the temporary folder gives the run its own
        // database.
        builder.UseSetting("ConnectionStrings:Database", $"Data Source={Path.Combine(Folder, "test.db")}");
        builder.UseSetting("Email:PickupDirectory", MailFolder);
        builder.UseSetting("AppSettings:UploadFolder", Path.Combine(Folder, "uploads"));
    }

    public async Task<HttpResponseMessage> LoginAsync(string email, string password) =>
        await CreateClient().PostAsJsonAsync("api/v1/users/login", new { email, password });

    /// <summary>
    /// Signs in as the admin account unless other credentials are given. EnsureSuccessStatusCode
    /// throws on a refused login, and the token is read from data.token in the response body.
    /// </summary>
    public async Task<HttpClient> SignedInClientAsync(string email = AdminEmail, string password = AdminPassword)
    {
        var response = await LoginAsync(email, password);
        response.EnsureSuccessStatusCode();
        using var body = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
        var client = CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", body.RootElement.GetProperty("data").GetProperty("token").GetString());
        return client;
    }
}

[CollectionDefinition(nameof(ApiCollection))]
public sealed class ApiCollection : ICollectionFixture<ApiFactory>;
