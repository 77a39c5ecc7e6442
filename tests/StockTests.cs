/*
 * xUnit tests that drive the stock pages through the simulated phone of the `AppTest` base class,
 * then check both the alerts the phone showed and the balances and transactions the server now
 * holds. Most tests log in, open a page from the menu, fill its fields and go through `Move` or
 * `ConfirmTap`, which assert that a confirmation question comes before anything reaches the
 * server. `AssertNothingMoved` pins the starting balances, so refused, declined, invalid or
 * unreachable requests are shown to have left every account and the transaction list untouched.
 */
using Xunit;

namespace Tests
{
    /// <summary>
    /// Commission calculator, transfer, withdraw, return stock, reports and other balance: each
    /// page as a user drives it, what it shows and what the server then holds.
    /// </summary>
    public class StockTests : AppTest
    {
        /// <summary>
        /// The exact question every confirmed button raises, and that `ConfirmTap` expects as the
        /// pending alert; declined requests leave only this text in the alert list.
        /// </summary>
        const string Confirm = "Confirm: Do you want to continue?";

        [Fact]
        public void BaseCommissionShowsTheServersCommission()
        {
            LogIn(Distributor, "1111");
            OpenFromMenu("COMMISSION CALCULATOR");
            Phone.Tap("Base Commission");
            string screen = Phone.Screen();
            Assert.Contains("1. Airtime", screen);
            Assert.Contains("2. Voucher", screen);
            Phone.Choose("Select Product", "Voucher");
            Phone.Choose("Select Service", "c2c");
            Phone.Type("Amount", "1000");
            ConfirmTap("Calculate");
            // 1.5 percent of 1000 is 15.00, which the page must show with two decimals.
            Assert.Equal("Message: Commission on 1000 for C2C Voucher at 1.5 percent is 15.00", Phone.Alerts[^1]);
        }

        [Fact]
        public void AdditionalCommissionShowsTheServersCommission()
        {
            LogIn(Distributor, "1111");
            OpenFromMenu("COMMISSION CALCULATOR");
            Phone.Tap("Additional Commission");
            string screen = Phone.Screen();
            Assert.Contains("5. DTH", screen);
            Assert.Contains("3. SMS", screen);
            Phone.Choose("Select Service", "VAS");
            Phone.Choose("Select Gateway", "USSD");
            Phone.Type("Amount", "1000");
            ConfirmTap("Calculate");
            // 2.25 percent of 1000 gives 22.50; the USSD and VAS choices are echoed back in the
            // message.
            Assert.Equal("Message: Commission on 1000 for VAS through USSD at 2.25 percent is 22.50", Phone.Alerts[^1]);
        }

        [Fact]
        public void TransferMovesStockToTheRetailer()
        {
            LogIn(Distributor, "1111");
            Move("TRANSFER", "Transfer", Retailer, "300");
            // Starting balances are 50000 and 1000, so 300 moved gives 49700 for the distributor
            // and 1300 for the retailer, and the first transaction gets ID T0001.
            Assert.Equal("Message: Transfer of 300 to 911000002 successful. Txn ID T0001. Balance 49700", Phone.Alerts[^1]);
            Assert.Equal(49700, User(Distributor).Balance);
            Assert.Equal(1300, User(Retailer).Balance);
            var t = Assert.Single(Server.Transactions);
            // The server records the type code, the acting user as `User`, the counterpart as
            // `Msisdn2` and the amount as a long.
            Assert.Equal(("TRF", Distributor, Retailer, 300L), (t.Type, t.User, t.Msisdn2, t.Amount));
        }

        [Fact]
        public void WithdrawTakesStockFromTheRetailer()
        {
            LogIn(Distributor, "1111");
            Move("WITHDRAW", "Withdraw", Retailer, "50");
            // A withdrawal runs the other way: 50000 + 50 = 50050 for the distributor and 1000 -
            // 50 = 950 for the retailer.
            Assert.Equal("Message: Withdrawal of 50 from 911000002 successful. Txn ID W0001. Balance 50050", Phone.Alerts[^1]);
            Assert.Equal(50050, User(Distributor).Balance);
            Assert.Equal(950, User(Retailer).Balance);
            Assert.Equal("WD", Assert.Single(Server.Transactions).Type);
        }

        [Fact]
        public void ReturnStockGivesStockBackToTheParent()
        {
            LogIn(Retailer, "1234");
            Move("RETURN STOCK", "Return", Distributor, "100");
            // The retailer returns 100, going from 1000 to 900, while its parent goes from 50000
            // to 50100.
            Assert.Equal("Message: Return of 100 to 911000001 successful. Txn ID S0001. Balance 900", Phone.Alerts[^1]);
            Assert.Equal(900, User(Retailer).Balance);
            Assert.Equal(50100, User(Distributor).Balance);
            Assert.Equal("RET", Assert.Single(Server.Transactions).Type);
        }

        [Fact]
        public void ReportsShowBalanceLastAndLastFiveTransactions()
        {
            LogIn(Distributor, "1111");
            Move("TRANSFER", "Transfer", Retailer, "300");
            Move("WITHDRAW", "Withdraw", Retailer, "50");
            OpenFromMenu("REPORTS");

            ConfirmTap("Stock Balance");
            // After both moves, 50000 - 300 + 50 = 49750.
            Assert.Equal("Message: Your balance is 49750", Phone.Alerts[^1]);

            ConfirmTap("Last Transaction");
            // The withdrawal is W0002, not W0001, because the transfer already took 0001. The
            // numbering counts all transactions, whatever their type.
            Assert.StartsWith("Message: Last transaction W0002 withdrawal of 50 from 911000002 to 911000001 on ", Phone.Alerts[^1]);

            // The page puts each of the server's ", "-joined entries on its own line, newest first.
            ConfirmTap("Last 5 Transactions");
            string[] lines = Phone.Alerts[^1].Split('\n', StringSplitOptions.RemoveEmptyEntries);
            // Only two transactions exist, so the last-five list has two lines, and only the first
            // line carries the `Message: ` prefix.
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("Message: W0002 withdrawal of 50 from 911000002 to 911000001 on ", lines[0]);
            Assert.StartsWith("T0001 transfer of 300 from 911000001 to 911000002 on ", lines[1]);
        }

        [Fact]
        public void OtherBalanceShowsTheRetailersBalance()
        {
            LogIn(Distributor, "1111");
            OpenFromMenu("OTHER BALANCE");
            Phone.Type("Mobile Number", Retailer);
            ConfirmTap("Check Balance");
            // The retailer's untouched starting balance of 1000.
            Assert.Equal("Message: Balance of 911000002 is 1000", Phone.Alerts[^1]);
        }

        [Fact]
        public void EmptyRequiredFieldStopsWithItsAlertAndSendsNothing()
        {
            LogIn(Distributor, "1111");
            // Each tap below fails a different field check. Values typed earlier on the same page
            // stay in place, so the next tap on that page meets the next missing field.
            OpenFromMenu("TRANSFER");
            Phone.Tap("Transfer");
            Phone.Type("Mobile Number", Retailer);
            Phone.Tap("Transfer");
            OpenFromMenu("WITHDRAW");
            Phone.Type("Mobile Number", Retailer);
            Phone.Tap("Withdraw");
            OpenFromMenu("RETURN STOCK");
            Phone.Type("Amount", "10");
            Phone.Tap("Return");
            OpenFromMenu("OTHER BALANCE");
            Phone.Tap("Check Balance");
            OpenFromMenu("COMMISSION CALCULATOR");
            Phone.Tap("Base Commission");
            Phone.Tap("Calculate");
            Phone.Type("Amount", "1000");
            Phone.Tap("Calculate");
            Phone.Choose("Select Product", "Airtime");
            Phone.Tap("Calculate");
            // Going back leaves Base Commission, so Additional Commission can be opened from the
            // calculator page.
            Phone.Back();
            Phone.Tap("Additional Commission");
            Phone.Type("Amount", "1000");
            Phone.Tap("Calculate");
            Phone.Choose("Select Gateway", "App");
            Phone.Tap("Calculate");

            string number = "Alert: Please enter the mobile number.", amount = "Alert: Please enter the amount.",
                product = "Alert: Please select a product.", service = "Alert: Please select a service.";
            // Ten failing taps in order: transfer with nothing, then with a number only; withdraw
            // without amount; return without number; other balance empty; base calculate empty,
            // then with amount, then with product; additional with amount, then with gateway. On
            // the Base page the amount is checked before the product.
            Assert.Equal(new[] { number, amount, amount, number, number, amount, product, service, product, service }, Phone.Alerts);
            // No question is left waiting, so validation stops each tap before the confirmation is
            // asked.
            Assert.Null(Phone.PendingAlert);
            AssertNothingMoved();
        }

        [Fact]
        public void TransferBeyondTheBalanceIsRefused()
        {
            LogIn(Distributor, "1111");
            Move("TRANSFER", "Transfer", Retailer, "50001");
            Assert.Equal("Message: Insufficient balance 50000 of 911000001 for 50001", Phone.Alerts[^1]);
            AssertNothingMoved();
        }

        [Fact]
        public void OutsideTheHierarchyIsRefused()
        {
            LogIn(Distributor, "1111");
            Move("WITHDRAW", "Withdraw", OtherRetailer, "10");
            // Withdrawing from the other distributor's retailer is refused before any stock moves.
            Assert.Equal("Message: 922000002 is not in your hierarchy", Phone.Alerts[^1]);
            // The transfer check, the same one a retailer's transfer to a non-child meets.
            Move("TRANSFER", "Transfer", OtherRetailer, "10");
            Assert.Equal("Message: 922000002 is not in your hierarchy", Phone.Alerts[^1]);
            OpenFromMenu("OTHER BALANCE");
            Phone.Type("Mobile Number", OtherRetailer);
            ConfirmTap("Check Balance");
            Assert.Equal("Message: 922000002 is not in your hierarchy", Phone.Alerts[^1]);

            // A retailer has no TRANSFER in its menu; it may return stock to its own parent only.
            OpenFromMenu("SIGN OUT");
            LogIn(Retailer, "1234");
            Move("RETURN STOCK", "Return", OtherDistributor, "10");
            Assert.Equal("Message: 922000001 is not your parent", Phone.Alerts[^1]);
            // The other distributor's balance of 20000 must stay as it was, because
            // `AssertNothingMoved` does not cover that account.
            Assert.Equal(20000, User(OtherDistributor).Balance);
            AssertNothingMoved();
        }

        [Fact]
        public void UnreachableServerLeavesEachFormToTryAgain()
        {
            LogIn(Distributor, "1111");
            StopServer();
            OpenFromMenu("TRANSFER");
            Phone.Type("Mobile Number", Retailer);
            Phone.Type("Amount", "300");
            Phone.Tap("Transfer");
            // While the question waits, a second tap cannot start a second transfer.
            Assert.Throws<InvalidOperationException>(() => Phone.Tap("Transfer"));
            Phone.Answer(true);
            Assert.Equal(Unreachable, Phone.Alerts[^1]);
            // After the failure the form stays filled, so tapping again raises the question anew.
            Phone.Tap("Transfer");
            Assert.Equal(Confirm, Phone.PendingAlert);
            Phone.Answer(false);

            OpenFromMenu("RETURN STOCK");
            Phone.Type("Mobile Number", Distributor);
            Phone.Type("Amount", "100");
            TapAgainAfterNoReply("Return");

            OpenFromMenu("OTHER BALANCE");
            Phone.Type("Mobile Number", Retailer);
            TapAgainAfterNoReply("Check Balance");
            // One failure came from the transfer and the two `TapAgainAfterNoReply` calls add the
            // rest, making three in all.
            Assert.Equal(3, Phone.Alerts.Count(a => a == Unreachable));
        }

        [Fact]
        public void DeclinedConfirmationSendsNothing()
        {
            LogIn(Distributor, "1111");
            Move("TRANSFER", "Transfer", Retailer, "300", accept: false);
            Move("WITHDRAW", "Withdraw", Retailer, "50", accept: false);
            OpenFromMenu("OTHER BALANCE");
            Phone.Type("Mobile Number", Retailer);
            ConfirmTap("Check Balance", accept: false);
            OpenFromMenu("REPORTS");
            ConfirmTap("Stock Balance", accept: false);
            // Only the questions: no reply from the server was shown.
            Assert.All(Phone.Alerts, a => Assert.Equal(Confirm, a));
            // Four confirmed buttons were declined, so there are four questions and nothing else.
            Assert.Equal(4, Phone.Alerts.Count);
            AssertNothingMoved();
        }

        /// <summary>Opens the page from the menu, fills number and amount, taps and answers the question.</summary>
        void Move(string row, string button, string msisdn, string amount, bool accept = true)
        {
            // Both fields are filled before the tap, so validation passes and the confirmation
            // question is reached.
            OpenFromMenu(row);
            Phone.Type("Mobile Number", msisdn);
            Phone.Type("Amount", amount);
            ConfirmTap(button, accept);
        }

        /// <summary>Taps the button; nothing is sent until the confirmation is answered.</summary>
        void ConfirmTap(string button, bool accept = true)
        {
            // Counted before the tap, so the second check shows that showing the question added no
            // transaction.
            int moves = Server.Transactions.Count;
            Phone.Tap(button);
            Assert.Equal(Confirm, Phone.PendingAlert);
            Assert.Equal(moves, Server.Transactions.Count);
            // Accepting sends the request to the server, while declining drops it. Tests then read
            // the reply as the last alert.
            Phone.Answer(accept);
        }

        /// <summary>
        /// The starting balances are 50000 for the distributor, 1000 for the retailer and 800 for
        /// the other retailer, with no transactions recorded; any request that got through would
        /// break one of these checks.
        /// </summary>
        void AssertNothingMoved()
        {
            Assert.Empty(Server.Transactions);
            Assert.Equal(50000, User(Distributor).Balance);
            Assert.Equal(1000, User(Retailer).Balance);
            Assert.Equal(800, User(OtherRetailer).Balance);
        }
    }
}
