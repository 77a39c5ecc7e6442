using PhoneStandIn;
using StubServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test gets a fresh replacement server (state from users.csv) on the app's port and a
    /// fresh App on the stand-in phone. The certificate comes from stubs/Server/cert.sh (test.sh).
    /// </summary>
    public abstract class AppTest : IAsyncLifetime
    {
        protected const string Distributor = "911000001", Retailer = "911000002", NewRetailer = "911000003",
            OtherDistributor = "922000001", OtherRetailer = "922000002", Subscriber = "912345678";

        static AppTest()
        {
            // The app keeps its credentials and device id under LocalApplicationData.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("app-data").FullName);
        }

        protected GatewayServer Server { get; private set; }
        protected Phone Phone { get; private set; }

        /// <summary>What the version service answers; the app's own version unless a test says.</summary>
        protected virtual double LatestVersion => GatewayServer.AppVersion;

        public async Task InitializeAsync()
        {
            Server = await GatewayServer.StartAsync(Path.Combine(AppContext.BaseDirectory, "users.csv"),
                Environment.GetEnvironmentVariable("SERVER_CERT"), Environment.GetEnvironmentVariable("SERVER_KEY"),
                LatestVersion, log: _ => { });
            Phone = Phone.Start();
        }

        public async Task DisposeAsync()
        {
            Phone.WaitIdle();
            await Server.DisposeAsync();
        }

        protected User User(string msisdn) => Server.Users[msisdn];

        /// <summary>What the app's request helper shows when the server cannot be reached.</summary>
        protected const string Unreachable = "Error:: Server Is Busy .Please Try Again Later.";

        /// <summary>Stops the replacement server: from then on the app finds it unreachable.</summary>
        protected void StopServer() => Server.StopAsync().GetAwaiter().GetResult();

        /// <summary>
        /// With the server stopped: the confirmed tap ends in the unreachable alert, and the button
        /// takes a second tap (its question answered no).
        /// </summary>
        protected void TapAgainAfterNoReply(string button)
        {
            Phone.Tap(button);
            Phone.Answer(true);
            Assert.Equal(Unreachable, Phone.Alerts[^1]);
            Phone.Tap(button);
            Assert.NotNull(Phone.PendingAlert);
            Phone.Answer(false);
        }

        /// <summary>Number, ENTER, PIN, Verify: a registered user lands on the menu's dashboard.</summary>
        protected void LogIn(string msisdn, string pin)
        {
            Phone.Type("Mobile Number", msisdn);
            Phone.Tap("ENTER");
            Phone.Type("Enter your PIN", pin);
            Phone.Tap("Verify");
        }

        /// <summary>Opens a page from the side menu by its row text.</summary>
        protected void OpenFromMenu(string row)
        {
            Phone.Menu();
            Phone.Tap(row);
        }
    }
}
