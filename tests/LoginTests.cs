using Xunit;

namespace Tests
{
    public class LoginTests : AppTest
    {
        [Fact]
        public void PinAuthenticationOpensTheMenu()
        {
            LogIn(Retailer, "1234");
            Assert.Contains("Welcome", Phone.Screen());
            Assert.NotNull(User(Retailer).Token);
        }
    }
}
