using System.Globalization;
using dorsario._1;
using dorsario._1.LocaleFiles;
using dorsario._1.View;
using dorsario._1.View.Hamburger;
using StubServer;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    /// <summary>Login, first login with OTP, the menus per category, options, sign out, session ends.</summary>
    public class AccountTests : AppTest
    {
        /// <summary>
        /// Matched with Contains against all alerts, since the confirmation and other alerts of the
        /// same flow also land in Phone.Alerts.
        /// </summary>
        const string Expired = "Message: Your session has expired. Please log in again";

        /// <summary>What the app keeps in its credentials file (user name, token).</summary>
        (string UserName, string Token) Stored() => Phone.Run(() =>
        {
            var store = DependencyService.Get<ICredentialsService>();
            return (store.UserName, store.Token);
        });

        /// <summary>
        /// Comparing the whole alert list proves that the empty-number alert is the only one; with
        /// no alert hooks set, this class's server also reports the app's own version. The second
        /// ENTER, with a number, moves on without asking the server anything the test can see.
        /// </summary>
        [Fact]
        public void NumberAndEnterOpenThePinPage()
        {
            Phone.Tap("ENTER");
            Assert.Equal(new[] { "Alert: Please enter the mobile number." }, Phone.Alerts);
            Assert.IsType<MainPage>(Phone.CurrentPage);

            Phone.Type("Mobile Number", Retailer);
            Phone.Tap("ENTER");
            Assert.IsType<PinAuthPage>(Phone.CurrentPage);
            Assert.Contains("PIN Authentication", Phone.Screen());
        }

        /// <summary>
        /// The labels change with the language, so the buttons are tapped by their Spanish and then
        /// English texts. Logging in after switching back shows that the login page still works as
        /// before.
        /// </summary>
        [Fact]
        public void LanguageButtonSwitchesTheLoginPage()
        {
            Phone.Tap("Español");
            string spanish = Phone.Screen();
            Assert.Contains("Bienvenido", spanish);
            Assert.Contains("ENTRAR", spanish);
            Assert.Contains("Inglés", spanish);

            Phone.Tap("Inglés");
            string english = Phone.Screen();
            Assert.Contains("Enter your mobile number", english);
            Assert.Contains("Español", english);
            Phone.Type("Mobile Number", Retailer);
            Phone.Tap("ENTER");
            Assert.Contains("PIN Authentication", Phone.Screen());
        }

        /// <summary>
        /// The dashboard greets by number (Retailer here). The server's record holds a token after
        /// the PIN check, and the app stored exactly that user and token.
        /// </summary>
        [Fact]
        public void PinAuthenticationOpensTheMenu()
        {
            LogIn(Retailer, "1234");
            Assert.IsType<DashBoardPage>(Phone.CurrentPage);
            Assert.Contains("Welcome 911000002", Phone.Screen());
            Assert.NotNull(User(Retailer).Token);
            Assert.Equal((Retailer, User(Retailer).Token), Stored());
        }

        /// <summary>
        /// NewRetailer is not registered, so a correct PIN leads to NewUserPage instead of the
        /// dashboard. The OTP is read from the server's user record, standing for what the user
        /// would receive. Registered only turns true after Submit, and the PIN typed at login
        /// becomes the stored PIN.
        /// </summary>
        [Fact]
        public void FirstLoginIsConfirmedByOtp()
        {
            LogIn(NewRetailer, "2468");
            Assert.IsType<NewUserPage>(Phone.CurrentPage);
            Assert.False(User(NewRetailer).Registered);

            Phone.Type("OTP", User(NewRetailer).PendingOtp);
            Phone.Tap("Submit");
            Assert.IsType<DashBoardPage>(Phone.CurrentPage);
            Assert.Contains("Welcome 911000003", Phone.Screen());
            Assert.True(User(NewRetailer).Registered);
            Assert.Equal("2468", User(NewRetailer).Pin);
        }

        /// <summary>The texts of the screen's tiles or rows ("tile", "row").</summary>
        List<string> Shown(string kind) => Phone.Screen().Split('\n')
            .Where(line => line.Contains("] " + kind + ": "))
            .Select(line => line.Substring(line.IndexOf(": ") + 2).Trim()).ToList();

        /// <summary>
        /// Shown keeps the text after the first ": " of each screen line marked "] tile: " or "]
        /// row: ", so a line ending in "] tile: RECHARGE" gives "RECHARGE". The side menu must list
        /// HOME, then the dashboard tiles in the dashboard's order, then SIGN OUT with the app's
        /// version. A retailer gets RECHARGE but no TRANSFER, and a distributor the reverse.
        /// </summary>
        [Fact]
        public void MenuRowsAndTilesFollowTheCategory()
        {
            LogIn(Retailer, "1234");
            List<string> tiles = Shown("tile");
            Phone.Menu();
            List<string> rows = Shown("row");
            Assert.Equal(new[] { "HOME" }.Concat(tiles).Append("SIGN OUT    v2.0"), rows);
            Assert.Contains("RECHARGE", tiles);
            Assert.DoesNotContain("TRANSFER", tiles);
            // The menu is still open from Phone.Menu, so the SIGN OUT row can be tapped directly.
            // The second LogIn then starts from the login page.
            Phone.Tap("SIGN OUT");

            LogIn(Distributor, "1111");
            tiles = Shown("tile");
            Phone.Menu();
            rows = Shown("row");
            Assert.Equal(new[] { "HOME" }.Concat(tiles).Append("SIGN OUT    v2.0"), rows);
            Assert.Contains("TRANSFER", tiles);
            Assert.DoesNotContain("RECHARGE", tiles);
            // Tapped while the menu is open, so REPORTS here is the menu row, not a tile.
            Phone.Tap("REPORTS");
            Assert.IsType<ReportsPage>(Phone.CurrentPage);
            Assert.Contains("Stock Balance", Phone.Screen());
        }

        /// <summary>Options, Change PIN, the three PINs, Change, Yes.</summary>
        void ChangePinFrom1234To5678()
        {
            // Expects to be signed in with PIN 1234. Answer(true) confirms the question that
            // Change raises. OtherDeviceIsSignedOut reuses this helper to make a request that the
            // server refuses.
            OpenFromMenu("OPTIONS");
            Phone.Tap("Change PIN");
            Phone.Type("Old PIN", "1234");
            Phone.Type("New PIN", "5678");
            Phone.Type("Confirm New PIN", "5678");
            Phone.Tap("Change");
            Phone.Answer(true);
        }

        /// <summary>
        /// A successful change signs the user out, which is why the page is MainPage again. The
        /// server keeps the new PIN.
        /// </summary>
        [Fact]
        public void ChangePinSetsTheNewPinAndReturnsToLogin()
        {
            LogIn(Retailer, "1234");
            ChangePinFrom1234To5678();
            Assert.Contains("Message: PIN changed. Please log in again with the new PIN", Phone.Alerts);
            Assert.IsType<MainPage>(Phone.CurrentPage);
            Assert.Equal("5678", User(Retailer).Pin);
        }

        /// <summary>
        /// The server stops only after a successful login, so only the later requests fail. Signing
        /// out still reaches the login page with the server down. The Verify tap inside LogIn gives
        /// the first unreachable alert, and the extra Verify gives the second, while the page stays
        /// on PIN authentication.
        /// </summary>
        [Fact]
        public void UnreachableServerLeavesPinChangeAndSignInToTryAgain()
        {
            LogIn(Retailer, "1234");
            StopServer();
            OpenFromMenu("OPTIONS");
            Phone.Tap("Change PIN");
            Phone.Type("Old PIN", "1234");
            Phone.Type("New PIN", "5678");
            Phone.Type("Confirm New PIN", "5678");
            TapAgainAfterNoReply("Change");

            OpenFromMenu("SIGN OUT");
            LogIn(Retailer, "1234");
            Phone.Tap("Verify");
            Assert.Equal(new[] { Unreachable, Unreachable }, Phone.Alerts.TakeLast(2));
            Assert.IsType<PinAuthPage>(Phone.CurrentPage);
        }

        /// <summary>
        /// The culture is set on the app's side before LogIn, so the dashboard is built with Arabic
        /// resources.
        /// </summary>
        [Fact]
        public void ArabicDashboardPutsItsTilesInItsTwoColumnsFromTheRight()
        {
            Phone.Run(() => AppResources.Culture = new CultureInfo("ar"));
            LogIn(Retailer, "1234");
            var page = Assert.IsType<DashBoardPage>(Phone.CurrentPage);
            // The logo spans row 0; the tiles follow from the right, two to a row.
            var places = Phone.Run(() => ((Grid)page.Content).Children.Skip(1)
                .Select(tile => (Grid.GetColumn(tile), Grid.GetRow(tile))).Take(4).ToList());
            // Each pair is (column, row). The first tile takes column 1 of row 1, the right side;
            // the second takes column 0; the third and fourth repeat this in row 2.
            Assert.Equal(new[] { (1, 1), (0, 1), (1, 2), (0, 2) }, places);
        }

        /// <summary>
        /// The Spanish texts show on the page that stays open, and also in the side menu opened
        /// afterwards (OPCIONES), not only on the login page.
        /// </summary>
        [Fact]
        public void ChangeLanguageFromOptionsShowsSpanish()
        {
            LogIn(Retailer, "1234");
            OpenFromMenu("OPTIONS");
            Phone.Tap("Change Language");
            Assert.IsType<ChangeLangPage>(Phone.CurrentPage);
            Phone.Tap("Español");
            string screen = Phone.Screen();
            Assert.Contains("CAMBIAR IDIOMA", screen);
            Assert.Contains("Inglés", screen);
            Phone.Menu();
            Assert.Contains("row: OPCIONES", Phone.Screen());
        }

        /// <summary>
        /// Signing out clears both parts of the stored credentials, not only the page.
        /// </summary>
        [Fact]
        public void SignOutReturnsToLoginAndForgetsTheCredentials()
        {
            LogIn(Retailer, "1234");
            OpenFromMenu("SIGN OUT");
            Assert.IsType<MainPage>(Phone.CurrentPage);
            Assert.Contains("Enter your mobile number", Phone.Screen());
            Assert.Equal((null, null), Stored());
        }

        /// <summary>
        /// The direct USRAUTH call with another IMEI acts as a login on a second phone, so the
        /// server's token no longer matches the one the app holds. The next confirmed request
        /// (Stock Balance) is refused: the app shows Expired, returns to login and clears what it
        /// stored.
        /// </summary>
        [Fact]
        public void StaleTokenSignsOut()
        {
            LogIn(Retailer, "1234");
            // The user logs in on another phone: the server issues a new token.
            Server.State.HandleGateway("TYPE=USRAUTH&MSISDN=" + Retailer + "&PIN=1234&IMEI=elsewhere",
                new Dictionary<string, string>());
            OpenFromMenu("REPORTS");
            Phone.Tap("Stock Balance");
            Phone.Answer(true);
            Assert.Contains(Expired, Phone.Alerts);
            Assert.IsType<MainPage>(Phone.CurrentPage);
            Assert.Equal((null, null), Stored());
        }

        /// <summary>
        /// AppTest points XDG_DATA_HOME to a temporary folder, and .NET uses that folder for
        /// LocalApplicationData on Linux. The device-id file is written there, under the app's
        /// folder, with 16 hex characters from a new Guid. The refused PIN change must leave the
        /// server's PIN at 1234, so the device is checked before the change is applied.
        /// </summary>
        [Fact]
        public void OtherDeviceIsSignedOut()
        {
            LogIn(Retailer, "1234");
            // A different phone has a different device id.
            string deviceId = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "dorsario._1", "device-id");
            File.WriteAllText(deviceId, Guid.NewGuid().ToString("N").Substring(0, 16));
            ChangePinFrom1234To5678();
            Assert.Contains("Message: This device is not the one you logged in with. Please log in again", Phone.Alerts);
            Assert.IsType<MainPage>(Phone.CurrentPage);
            Assert.Equal((null, null), Stored());
            Assert.Equal("1234", User(Retailer).Pin);
        }

        /// <summary>
        /// With no PIN, Verify stops on the page and the server issues no token. With no OTP,
        /// Submit stops as well, and PendingOtp stays the one issued at Verify, so the empty Submit
        /// made the server issue no new OTP.
        /// </summary>
        [Fact]
        public void EmptyPinOrOtpStopsWithItsAlert()
        {
            Phone.Type("Mobile Number", NewRetailer);
            Phone.Tap("ENTER");
            Phone.Tap("Verify");
            Assert.Equal(new[] { "Alert: Please enter your PIN." }, Phone.Alerts);
            Assert.IsType<PinAuthPage>(Phone.CurrentPage);
            Assert.Null(User(NewRetailer).Token);

            Phone.Type("Enter your PIN", "2468");
            Phone.Tap("Verify");
            string otp = User(NewRetailer).PendingOtp;
            Phone.Tap("Submit");
            Assert.Equal("Alert: Please enter the OTP.", Phone.Alerts.Last());
            Assert.IsType<NewUserPage>(Phone.CurrentPage);
            Assert.False(User(NewRetailer).Registered);
            Assert.Equal(otp, User(NewRetailer).PendingOtp);
        }

        /// <summary>
        /// The alert carries the server's wording, prefixed "Error: ". The user's record gets no
        /// token.
        /// </summary>
        [Fact]
        public void WrongPinShowsTheServerMessageAndStays()
        {
            LogIn(Retailer, "9999");
            Assert.Equal(new[] { "Error: Wrong mobile number or PIN" }, Phone.Alerts);
            Assert.IsType<PinAuthPage>(Phone.CurrentPage);
            Assert.Null(User(Retailer).Token);
        }

        /// <summary>
        /// Removing the letters from "9a1b1000002345" leaves the 12 digits 911000002345, and
        /// cutting them to 10 leaves 9110000023. The "\n" makes sure nothing follows on that screen
        /// line.
        /// </summary>
        [Fact]
        public void NumberEntryDropsNonDigitsAndCutsAtTenDigits()
        {
            Phone.Type("Mobile Number", "9a1b1000002345");
            Assert.Contains("Mobile Number: 9110000023\n", Phone.Screen());

            // Text cleared to null by code passes both behaviours.
            var number = Phone.Run(() => ((MainPage)Phone.CurrentPage).FindByName<Entry>("etopMsisdn"));
            // Text is set to null in code, bypassing typing; the next Type and ENTER must still
            // work.
            Phone.Run(() => number.Text = null);
            Phone.Type("Mobile Number", Retailer);
            Phone.Tap("ENTER");
            Assert.IsType<PinAuthPage>(Phone.CurrentPage);
        }
    }

    /// <summary>The version check on the first login page, with a newer app on the server.</summary>
    public class UpgradeTests : AppTest
    {
        /// <summary>
        /// xUnit builds the class before it calls InitializeAsync, so this static field is set
        /// before Phone.Start creates the app.
        /// </summary>
        public UpgradeTests() => MainPage.isAlert = true;

        /// <summary>
        /// The server then reports 3.0, newer than the app's own 2.0.
        /// </summary>
        protected override double LatestVersion => 3.0;

        [Fact]
        public void NewerVersionOffersTheDownload()
        {
            // The alert waits for an answer; answering yes opens exactly one URI, the download.
            Assert.Equal("Alert: A new version of the app is available.", Phone.PendingAlert);
            Phone.Answer(true);
            Assert.Equal(new[] { "https://downloads.example/torvetix/mobileapp/dorsario.x_1.Droid-Signed.apk" }, Phone.OpenedUris);
        }
    }

    /// <summary>The version check when the server has the app's own version.</summary>
    public class CurrentVersionTests : AppTest
    {
        public CurrentVersionTests() => MainPage.isAlert = true;

        [Fact]
        public void SameVersionAsksNothing()
        {
            // With the server reporting the app's own version, no alert is shown or waiting, and
            // the login page stays.
            Assert.Null(Phone.PendingAlert);
            Assert.Empty(Phone.Alerts);
            Assert.IsType<MainPage>(Phone.CurrentPage);
        }
    }
}
