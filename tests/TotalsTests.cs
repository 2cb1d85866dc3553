/*
 * Tests for the total pages. The hosted app is pointed at loopback addresses, and a separate
 * Stubs.dll process is started with one argument per register. Each page's text after the total
 * label is then compared with the values that process was given. The process is always killed at
 * the end, so no two tests share a running one.
 */
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace AccountableAPI.Tests
{
    public class StandInsFactory : WebApplicationFactory<Program>
    {
        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseSetting("IPServerAddress", "127.0.0.1").UseSetting("IPMasterServerAddress", "127.0.0.1");
        }
    }

    public class TotalsTests : IClassFixture<StandInsFactory>
    {
        private readonly HttpClient _client;

        public TotalsTests(StandInsFactory factory)
        {
            _client = factory.CreateClient();
            // Constructors cannot await, so the sign-in is blocked on; xUnit builds a new instance
            // per test, so every test starts with a fresh signed-in client.
            HomeControllerTests.SignIn(_client, "antonikrolo", "<password-1>").GetAwaiter().GetResult();
        }

        private static Process StartStandIns(params string[] args)
        {
            var stubs = Process.Start(new ProcessStartInfo("dotnet", args.Prepend(Path.Combine(AppContext.BaseDirectory, "Stubs.dll"))) { RedirectStandardOutput = true });
            // Blocks until the process writes its first line, so no page is requested before then.
            stubs.StandardOutput.ReadLine();
            return stubs;
        }

        private async Task<string> Total(string page)
        {
            var html = WebUtility.HtmlDecode(await _client.GetStringAsync("/Home/" + page));
            // The page is HTML-decoded first so encoded characters compare as plain text; the
            // greedy capture takes everything after the label up to the last closing paragraph tag
            // on that line.
            return Regex.Match(html, "Ukupno: (.*)</p>").Groups[1].Value;
        }

        private async Task AssertTotals(string[] registers, params (string Page, string Total)[] expected)
        {
            var stubs = StartStandIns(registers);
            try
            {
                foreach (var (page, total) in expected)
                {
                    Assert.Equal(total, await Total(page));
                }
            }
            finally
            {
                // Waiting for exit ensures the process is gone before the next test starts
                // another.
                stubs.Kill();
                stubs.WaitForExit();
            }
        }

        [Fact]
        public Task TotalPageShowsItsOwnRegistersTotalForItsDay() => AssertTotals(
            new[] { "4=127.0.0.2=11.111,12.222", "48=127.0.0.3=21.111,22.222", "64=127.0.0.4=31.111,32.222", "65=127.0.0.5=41.111,42.222" },
            ("IPJucerQuadaTecKasa1", "11.11"), ("IPDanasQuadaTecKasa1", "12.22"),
            ("IPJucerElrenexInKasa1", "21.11"),
            ("IPJucerDorlaZa", "31.11"), ("IPDanasDorlaZa", "32.22"),
            ("IPJucerBravatecKasa1", "41.11"), ("IPDanasBravatecKasa1", "42.22"));

        [Fact]
        public Task TotalIsRoundedByItsThirdDecimal() => AssertTotals(
            new[] { "4=127.0.0.2=1.116,1.114", "65=127.0.0.3=15.996,0.995", "64=127.0.0.4=123456789012.4567,123456789012.3451" },
            ("IPJucerQuadaTecKasa1", "1.12"), ("IPDanasQuadaTecKasa1", "1.11"),
            ("IPJucerBravatecKasa1", "16.00"), ("IPDanasBravatecKasa1", "1.00"),
            ("IPJucerDorlaZa", "9012.46"), ("IPDanasDorlaZa", "9012.35"));

        [Fact]
        public async Task TotalPageSaysSoWhenAServerCannotBeReached()
        {
            const string message = "Aplikacija pokušava doći do rezultata. Molimo pokušajte kasnije.";
            // No process has been started yet, so these first checks see nothing answering; the
            // last check starts one with an address but no values.
            Assert.Equal(message, await Total("IPJucerDorlaZa"));
            Assert.Equal(message, await Total("IPDanasDorlaZa"));
            await AssertTotals(new[] { "64=127.0.0.4" }, ("IPJucerDorlaZa", message));
        }

        [Fact]
        public async Task IndexDatesShowsWhatTheMasterAnswers()
        {
            await AssertTotals(new[] { "master=12.5" }, ("IndexDates", "125"));
            await AssertTotals(new[] { "master=125" }, ("IndexDates", "Aplikacija pokušava doći do rezultata. Molimo pokušajte kasnije. Hvala."));
        }
    }
}
