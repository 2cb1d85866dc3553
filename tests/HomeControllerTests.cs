/*
 * Integration tests that host the app in memory and drive it over HTTP. SignIn posts the login
 * form together with its anti-forgery token. The tests then check where each sign-in redirects,
 * which pages render the expected markup once signed in, and that an anonymous client is sent to
 * the login page. One factory is shared per class through IClassFixture, but each test makes its
 * own client, so cookies never carry between tests.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace AccountableAPI.Tests
{
    public class HomeControllerTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> _factory;

        public HomeControllerTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// The form is fetched first so the client already holds the anti-forgery cookie that must
        /// match the posted token. Whether the returned response is the redirect itself or the page
        /// it leads to depends on the client's redirect option.
        /// </summary>
        public static async Task<HttpResponseMessage> SignIn(HttpClient client, string email, string password)
        {
            var form = await client.GetStringAsync("/Home/Login");
            // The pattern needs the hidden input's attributes in exactly the order name, type,
            // value; any other rendering order gives no match.
            var token = Regex.Match(form, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

            return await client.PostAsync("/Home/Login", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["Email"] = email,
                ["Password"] = password,
                ["__RequestVerificationToken"] = token,
            }));
        }

        [Theory]
        [InlineData("antonikrolo", "<password-1>", "/Home/LoginDravetorBelvaza")]
        [InlineData("elrenex", "<password-2>", "/Home/LoginElrenexIn")]
        [InlineData("antonikrolo", "<password-2>", "/Home/Login")]
        public async Task SigningInGoesWhereTheAccountLands(string email, string password, string landing)
        {
            // Redirects are not followed, so the 302 and its Location header can be read directly.
            var client = _factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            var response = await SignIn(client, email, password);

            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.Equal(landing, response.Headers.Location.OriginalString);
        }

        [Theory]
        [InlineData("/", "/Home/Login")]
        [InlineData("/Home/Privacy", "</p>")]
        [InlineData("/Home/LoginDravetorBelvaza", "/Home/BravatecKasa1")]
        [InlineData("/Home/LoginElrenexIn", "/Home/ElrenexInKasa1")]
        [InlineData("/Home/QuadaTecKasa1", "/Home/IPDanasQuadaTecKasa1")]
        [InlineData("/Home/DorlaZa", "/Home/IPJucerDorlaZa")]
        [InlineData("/Home/BravatecKasa1", "/Home/IPDanasBravatecKasa1")]
        [InlineData("/Home/ElrenexInKasa1", "/Home/IPJucerElrenexInKasa1")]
        [InlineData("/Home/Mistake", "</p>")]
        [InlineData("/Home/Error", "<code>")]
        public async Task PageOpens(string path, string content)
        {
            var client = _factory.CreateClient();
            // The response is ignored; only the authentication cookie the client keeps from it
            // matters here.
            await SignIn(client, "elrenex", "<password-2>");

            Assert.Contains(content, await client.GetStringAsync(path));
        }

        [Fact]
        public async Task OnlyTheHomePageOpensBeforeSigningIn()
        {
            var client = _factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/")).StatusCode);
            // The protected page redirects to the configured login path with a query attached, so
            // only the prefix is compared.
            Assert.StartsWith("/Home/Login?", (await client.GetAsync("/Home/IPDanasQuadaTecKasa1")).Headers.Location.PathAndQuery);
        }
    }
}
