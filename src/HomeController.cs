/*
 * Serves a cookie-authenticated MVC site that shows per-register totals fetched over raw TCP
 * sockets. Login checks a posted name and password against configuration and issues an
 * authentication cookie, after which the landing, register and total views can be reached. Each
 * IP… action passes a fixed register name to IndexToday or IndexYesterday. That method asks the
 * server at IPServerAddress on port 9700 for a device address, reads a comma-separated reply from
 * that device on port 9089 through CalculateToday or CalculateYesterday, rounds the value to two
 * decimals and hands it to the view in ViewBag.Total. IndexDates separately queries the server at
 * IPMasterServerAddress on port 9701.
 */
using AccountableAPI.Models;
using AccountableAPI.Data;
using System.Diagnostics;
using System.Globalization;
using System.Security.Claims;
using System.Net.Sockets;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System.Net.NetworkInformation;
using System;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Logging;


namespace AccountableAPI.Controllers
{
    /// <summary>
    /// Every action requires a signed-in user unless it carries AllowAnonymous, so Login, Mistake,
    /// Privacy, Error and Index stay reachable without the cookie.
    /// </summary>
    [Authorize]
    public class HomeController : Controller
    {
        private readonly ILogger<HomeController> _logger;
        private readonly ApplicationDbContext _context;
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Both server addresses are read from configuration once per controller instance. A
        /// missing key leaves the field null, and the later connect then throws inside the try
        /// block, so the user sees the fallback message instead of a total.
        /// </summary>
        public HomeController(ILogger<HomeController> logger, ApplicationDbContext context, IConfiguration configuration)
        {
            _logger = logger;
            _context = context;
            _configuration = configuration;
            IPServerAddress = configuration["IPServerAddress"];
            IPMasterServerAddress = configuration["IPMasterServerAddress"];
        }
        public string IPAddressOfClient = "";
        public string IPServerAddress = "";
        public string IPMasterServerAddress = "";
        public string IPElrenexInKasa1 = "";
        public string Total = "";
        public string Response = "";

        [AllowAnonymous]
        public IActionResult Login()
        {
            return View();
        }
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Login(Login login)
        {
            // The password is looked up under the configuration section "Passwords" with the
            // account name as key. On a match the cookie is issued first and the user is then
            // redirected to that account's own landing view.
            if (login.Email == "antonikrolo" && login.Password == _configuration["Passwords:antonikrolo"])
            {
                await SignIn(login.Email);
                return RedirectToAction(nameof(LoginDravetorBelvaza));
            }
            else
            {
                if (login.Email == "elrenex" && login.Password == _configuration["Passwords:elrenex"])
                {
                    await SignIn(login.Email);
                    return RedirectToAction(nameof(LoginElrenexIn));
                }
                else {
                    // Any other name or password sends the browser back to the GET Login form,
                    // with no error shown.
                    return RedirectToAction(nameof(Login));

                }
            }
        }
        private Task SignIn(string name)
        {
            // Builds an identity with a single Name claim under the cookie scheme. The cookie
            // handler must be registered in startup for SignInAsync to succeed, and later requests
            // pass Authorize because they carry this cookie.
            return HttpContext.SignInAsync(new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, name) }, CookieAuthenticationDefaults.AuthenticationScheme)));
        }
        public IActionResult LoginDravetorBelvaza()
        {
            return View();
        }
        public IActionResult LoginElrenexIn()
        {
            return View();
        }
 
        public IActionResult QuadaTecKasa1()
        {
            return View();
        }
        public IActionResult ElrenexInKasa1()
        {
            return View();
        }
        public IActionResult DorlaZa()
        {
            return View();
        }
        public IActionResult BravatecKasa1()
        {
            return View();
        }

        /// <summary>
        /// The register name chosen here selects the code that IndexToday sends. The view gets
        /// either a two-decimal total or the fallback message in ViewBag.Total.
        /// </summary>
        public IActionResult IPDanasQuadaTecKasa1()
        {
            string Kasa = "QuadaTecKasa1";

            string response = IndexToday(Kasa);
            ViewBag.Total = response;
            return View();
        }

        public IActionResult IPJucerQuadaTecKasa1()
        {
            string Kasa = "QuadaTecKasa1";
            string response = IndexYesterday(Kasa);
            ViewBag.Total = response;
            return View();
        }

        public IActionResult IPDanasBravatecKasa1()
        {
            string Kasa = "BravatecKasa1";
            string response = IndexToday(Kasa);
            ViewBag.Total = response;
            return View();
        }

        public IActionResult IPJucerBravatecKasa1()
        {
            string Kasa = "BravatecKasa1";
            string response = IndexYesterday(Kasa);
            ViewBag.Total = response;
            return View();
        }


        public IActionResult IPDanasDorlaZa()
        {
            string Kasa = "DorlaZa";
            string response = IndexToday(Kasa);
            ViewBag.Total = response;
            return View();
        }

        public IActionResult IPJucerDorlaZa()
        {
            string Kasa = "DorlaZa";
            string response = IndexYesterday(Kasa);
            ViewBag.Total = response;
            return View();
        }
        /// <summary>
        /// The name passed here must contain the exact substring that IndexYesterday tests for.
        /// Otherwise no code is matched and only a newline is sent to the server.
        /// </summary>
        public IActionResult IPJucerElrenexInKasa1()
        {
            string Kasa = "ElrenexKasa1";
            string response = IndexYesterday(Kasa);
            ViewBag.Total = response;
            return View();
        }

        /// <summary>
        /// Reads a comma-separated reply from the device and keeps the first field, which is the
        /// value IndexYesterday rounds.
        /// </summary>
        private string CalculateYesterday(string ipClientAddress)
        {
            string Response = "";
            int port = 9089;
            int readCount = 0;
            try
            {
                // Connects to the address returned by the port 9700 server, on fixed port 9089.
                // The device sends its reply without being sent anything first.
                using (TcpClient tcpc = new TcpClient(ipClientAddress, port))
                {
                    using (NetworkStream ns = tcpc.GetStream())
                    {
                        byte[] bytes = new byte[1024];
                        // A single Read takes whatever has arrived, up to 1024 bytes, and
                        // everything below parses only that chunk.
                        var read = ns.Read(bytes, 0, bytes.Length);
                        var response = Encoding.ASCII.GetString(bytes, 0, read);
                        // Field 0 is kept. A reply with no comma is used whole.
                        response = response.Split(',')[0];
                       
                        readCount++;
                        if (readCount > 0)
                        {
                            Console.WriteLine(response);
                            Response = response;

                            // Long padded values are cut to the last four integer digits and the
                            // first three decimals. For example, "0000001234.56789000" becomes
                            // "1234.567". The part before the dot must have at least four
                            // characters and the part after it at least three.
                            if (Response.Length > 15)
                            {
                                string[] splitResponse = Response.Split('.');
                                string cijeliDioBroja = splitResponse[0].Substring(splitResponse[0].Length - 4);
                                string decimalniDioBroja = splitResponse[1].Substring(0, 3);

                                Response = cijeliDioBroja + "." + decimalniDioBroja;

                            }
                            // Removes a trailing CRLF so that the later decimal parse sees only
                            // the number.
                            Response = Response.Replace("\r\n", "");
                            return Response;

                        }
                        else
                        {
                            Response = "1111";
                            return Response;
                        }


                    }
                }
            }
            catch (Exception e)
            {
                // Any socket or parse failure puts the fallback message in ViewBag and returns it.
                // The caller's TryParse then rejects it and returns the same message.
                this.ViewBag.Total = "Aplikacija pokušava doći do rezultata. Molimo pokušajte kasnije.";
                return this.ViewBag.Total;
            }
        }
        /// <summary>
        /// Identical to CalculateYesterday except that it keeps the second comma-separated field.
        /// </summary>
        private string CalculateToday(string ipClientAddress)
        {
            string Response = "";
            int port = 9089;
            int readCount = 0;
            try
            {
                using (TcpClient tcpc = new TcpClient(ipClientAddress, port))
                {
                    using (NetworkStream ns = tcpc.GetStream())
                    {
                        byte[] bytes = new byte[1024];
                        var read = ns.Read(bytes, 0, bytes.Length);
                        var response = Encoding.ASCII.GetString(bytes, 0, read);
                        // A reply with no comma makes index 1 out of range. That exception is
                        // caught below and yields the fallback message.
                        response = response.Split(',')[1];
                        readCount++;
                        if (readCount > 0)
                        {
                            Console.WriteLine(response);
                            Response = response;
                            if (Response.Length > 15)
                            {
                                string[] splitResponse = Response.Split('.');
                                string cijeliDioBroja = splitResponse[0].Substring(splitResponse[0].Length - 4);
                                string decimalniDioBroja = splitResponse[1].Substring(0, 3);

                                Response = cijeliDioBroja + "." + decimalniDioBroja;

                            }
                            Response = Response.Replace("\r\n", "");
                            return Response;

                        }
                        else
                        {
                            Response = "1111";
                            return Response;
                        }


                    }
                }
            }
            catch (Exception e)
            {
                this.ViewBag.Total = "Aplikacija pokušava doći do rezultata. Molimo pokušajte kasnije.";
                return this.ViewBag.Total;
            }
        }
        /// <summary>
        /// Runs the two-hop lookup for the previous total and rounds the result to two decimals. It
        /// returns either a string such as "1234.57" or the fallback message, and never throws for
        /// network errors.
        /// </summary>
        public string IndexYesterday(string kasa)
        {

            string code = string.Empty;
            string Response = "";
            // Maps the register name to the code string sent to the server, testing substrings in
            // this order. A name matching none leaves code empty.
            if (kasa.Contains("DorlaZa"))
            {
                code = "64";
            }
            else
            {
                if (kasa.Contains("ElrenexKasa1"))
                {
                    code = "48";
                }
                else
                {
                    if (kasa.Contains("BravatecKasa1"))
                    {
                        code = "65";
                    }
                    else
                    {
                        if (kasa.Contains("QuadaTecKasa1"))
                        {
                            code = "4";
                        }

                    }

                }
            }
            // The hostname and port on which the server application runs on
            string hostname = IPServerAddress;
            // Fixed port of the lookup server that turns a register code into a device address.
            int port = 9700;

            try
            {
                // Establish connection to server application
                using TcpClient client = new TcpClient();
                // Connection failures throw here and land in the catch below, leaving Response
                // empty.
                client.Connect(hostname, port);

                // Send the register code to the server application
                byte[] data = Encoding.ASCII.GetBytes(code + "\n");
                // The code is sent with a trailing newline, which the server is expected to use as
                // its end-of-request marker.
                NetworkStream stream = client.GetStream();
                stream.Write(data, 0, data.Length);

                // Receive response from server application
                byte[] buffer = new byte[1024];
                // The reply is treated as the device address. One Read takes up to 1024 bytes, and
                // a CRLF is stripped before use.
                int count = stream.Read(buffer, 0, buffer.Length);
                string ip = Encoding.ASCII.GetString(buffer, 0, count);
                if (!String.IsNullOrEmpty(ip))
                {
                    ip = ip.Replace("\r\n", "");
                    // Only a non-empty reply leads to the device query. An empty one leaves
                    // Response empty, which fails the parse check below.
                    Response = CalculateYesterday(ip);
                    client.Close();
                }

                client.Close();

            }
            catch (Exception e)
            {
                this.RedirectToAction(nameof(Mistake));
            }
            // Anything that is not an invariant-culture number, such as empty text or the fallback
            // message, stops here before the split below can fail.
            if (!decimal.TryParse(Response, NumberStyles.Number, CultureInfo.InvariantCulture, out _))
            {
                return "Aplikacija pokušava doći do rezultata. Molimo pokušajte kasnije.";
            }
            string response = string.Empty;
            string[] splitResponse = Response.Split('.');
            // Takes the third decimal digit to decide rounding, which requires a dot and at least
            // three digits after it. For example, "1234.567" gives "7".
            string TrecaDecimala = splitResponse[1].Substring(2,1);
            if (Convert.ToInt32(TrecaDecimala) >= 5)
            {
                int PrveDvijeDecimale = Convert.ToInt32(splitResponse[1].Substring(0, 2));
                // Rounds half up on the third decimal. In "1234.567", 56 becomes 57, giving
                // "1234.57".
                splitResponse[1] = (PrveDvijeDecimale + 1).ToString("00");
                // Carry case: "1234.995" gives 99 + 1 = 100, so the integer part becomes 1235 and
                // the decimals become "00", giving "1235.00".
                if (splitResponse[1] == "100")
                {
                    splitResponse[0] = (Convert.ToInt64(splitResponse[0]) + 1).ToString();
                    splitResponse[1] = "00";
                }
            }
            // Without rounding the extra digits are simply cut off, so "1234.564" returns
            // "1234.56".
            response = string.Format("{0}.{1}", splitResponse[0], splitResponse[1].Substring(0, 2));
            return response;
        }

        /// <summary>
        /// Same lookup, parse and rounding as IndexYesterday, but it reads the device's second
        /// field through CalculateToday.
        /// </summary>
        public string IndexToday(string kasa)
        {

            string code = string.Empty;
            string Response = "";
            if (kasa.Contains("DorlaZa"))
            {
                code = "64";
            }
            else
            {
                if (kasa.Contains("ElrenexKasa1"))
                {
                    code = "48";
                }
                else
                {
                    if (kasa.Contains("BravatecKasa1"))
                    {
                        code = "65";
                    }
                    else
                    {
                        if (kasa.Contains("QuadaTecKasa1"))
                        {
                            code = "4";
                        }

                    }

                }
            }
            // The hostname and port on which the server application runs on
            string hostname = IPServerAddress;
            int port = 9700;

            try
            {
                // Establish connection to server application
                using TcpClient client = new TcpClient();
                client.Connect(hostname, port);

                // Send the register code to the server application
                byte[] data = Encoding.ASCII.GetBytes(code + "\n");
                NetworkStream stream = client.GetStream();
                stream.Write(data, 0, data.Length);

                // Receive response from server application
                byte[] buffer = new byte[1024];
                int count = stream.Read(buffer, 0, buffer.Length);
                string ip = Encoding.ASCII.GetString(buffer, 0, count);
                if (!String.IsNullOrEmpty(ip))
                {
                    ip = ip.Replace("\r\n", "");
                    Response = CalculateToday(ip);
                    client.Close();
                }

                client.Close();

            }
            catch (Exception e)
            {
                this.RedirectToAction(nameof(Mistake));
            }
            if (!decimal.TryParse(Response, NumberStyles.Number, CultureInfo.InvariantCulture, out _))
            {
                return "Aplikacija pokušava doći do rezultata. Molimo pokušajte kasnije.";
            }
            string response = string.Empty;
            string[] splitResponse = Response.Split('.');
            // Needs at least three decimal digits; see the rounding example in IndexYesterday.
            string TrecaDecimala = splitResponse[1].Substring(2, 1);
            if (Convert.ToInt32(TrecaDecimala) >= 5)
            {
                int PrveDvijeDecimale = Convert.ToInt32(splitResponse[1].Substring(0, 2));
                PrveDvijeDecimale = PrveDvijeDecimale + 1;
                splitResponse[1] = PrveDvijeDecimale.ToString("00");
                // The carry into the integer part works the same way: "1234.995" becomes
                // "1235.00".
                if (splitResponse[1] == "100")
                {
                    splitResponse[0] = (Convert.ToInt64(splitResponse[0]) + 1).ToString();
                    splitResponse[1] = "00";
                }
            }
            response = string.Format("{0}.{1}", splitResponse[0], splitResponse[1].Substring(0, 2));
            return response;
        }
        /// <summary>
        /// Anonymous, so the page can be shown even to a user whose session has not been
        /// established.
        /// </summary>
        [AllowAnonymous]
        public IActionResult Mistake()
        {
            return View();
        }
        /// <summary>
        /// Queries the server at IPMasterServerAddress and shows its reply as a number in
        /// ViewBag.Total.
        /// </summary>
        public IActionResult IndexDates()
        {
            // The hostname and port on which the server application runs on
            string hostname = IPMasterServerAddress;

            // This server listens on its own port, 9701, separate from the 9700 lookup server.
            int port = 9701;


            int count = 0;
            string payload = "welvivo, 2222, 20-WelvivoTest";
            try
            {
                using (TcpClient client = new TcpClient(hostname, port))
                using (NetworkStream stream = client.GetStream())
                { 
                    // send data to the server
                    byte[] sendData = System.Text.Encoding.ASCII.GetBytes("Hello. I got a connection from front-end to back-end. Parameter: " + payload);
                    // The greeting and fixed payload are sent as one ASCII write with no
                    // terminator, and a single Read then takes the reply.
                    stream.Write(sendData, 0, sendData.Length);

                    // receive data from the server
                    byte[] receiveData = new byte[1024];
                    int bytesRead = stream.Read(receiveData, 0, receiveData.Length);
                    string response = System.Text.Encoding.ASCII.GetString(receiveData, 0, bytesRead);


                    count++;
                    if (count > 0)
                    {
                        Console.WriteLine("Master server connected: " + (response != null));
                        Console.WriteLine(response);
                        // Only the first two dot-separated parts are used. The dot is dropped
                        // rather than parsed, so "12.34" becomes "1234" and is converted to 1234.
                        string[] splitResponse = response.Split('.');
                        if (response.Contains("."))
                        {

                            string digits = splitResponse[0] + splitResponse[1];
                            double total = Convert.ToDouble(digits);
                            Console.WriteLine(total);

                            if (response == null)
                            {
                                ViewBag.Total = "No data";
                            }
                            else
                            {
                                ViewBag.Total = total;
                            }


                            client.Close();
                            Console.WriteLine("Going to end the newClient.");
                            Console.WriteLine("newClient ended.");
                        }
                        else
                        {
                            // A reply with no dot shows the fallback message instead of a number.
                            this.ViewBag.Total = "Aplikacija pokušava doći do rezultata. Molimo pokušajte kasnije. Hvala.";
                        }


                    }

                }

                return View();
            }
            catch (Exception ex)
            {
                // Any connection or conversion error is returned as plain text carrying the
                // exception message, instead of the view.
                return Content("Error: " + ex.Message, "text/plain");
            }
        }


        [AllowAnonymous]
        public IActionResult Privacy()
        {
            return View();
        }

        [AllowAnonymous]
        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Error()
        {
            // Shows the current Activity id when there is one, and otherwise the request's trace
            // identifier, so the failing request can be matched in logs.
            return View(new ErrorViewModel { RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier });
        }
        [AllowAnonymous]
        public IActionResult Index()
        {

            return View();
        }

    }
}
