/*
 * Sign-in tests. A token from the factory opens an authorized route that an anonymous client gets
 * 401 on, and a wrong password gets 401 with no token in the body. The revenue-officer sample
 * route returns a token for the admin credentials.
 */
using System.Net;
using System.Net.Http.Json;

namespace Backend.Tests;

[Collection(nameof(ApiCollection))]
public sealed class SignInTests(ApiFactory factory)
{
    [Fact]
    public async Task Login_token_opens_an_authorized_route()
    {
        var client = await factory.SignedInClientAsync();

        var response = await client.PostAsJsonAsync("api/v1/get-all-annual-review-returns-list", new { taxYear = "2024" });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // A plain CreateClient carries no bearer header, so it is the unauthenticated baseline.
        var anonymous = await factory.CreateClient().PostAsJsonAsync("api/v1/get-all-annual-review-returns-list", new { taxYear = "2024" });
        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
    }

    [Fact]
    public async Task Wrong_password_is_refused_without_a_token()
    {
        var response = await factory.LoginAsync(ApiFactory.AdminEmail, "wrong-password");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        // The check is on the whole body text, so "token" may not appear anywhere, not only as a
        // property name.
        Assert.DoesNotContain("token", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Revenue_officer_sample_route_signs_in()
    {
        var response = await factory.CreateClient().PostAsJsonAsync("api/selfService/revenueOfficiers-sample-two",
            new { email = ApiFactory.AdminEmail, password = ApiFactory.AdminPassword });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("token", await response.Content.ReadAsStringAsync());
    }
}
