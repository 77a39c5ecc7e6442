/*
 * Drives each sale screen of the signed-in retailer through the phone and then checks the server's
 * side. It expects one Transaction with the expected fields, the retailer's balance after the
 * debit, and the app's last alert. OpenOffers and Recharge chain the login, the RECHARGE tile, the
 * IRIS offer list and the confirmation for the recharge tests. The refusal tests check that
 * nothing reaches the server, or that a stopped server leaves each button usable again. Balances
 * are worked from the starting 1000, minus the price, plus any bonus.
 */
using dorsario._1.View;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Sales as the registered retailer (balance 1000) to the subscriber: recharge through the IRIS
    /// offers, VAS and DTH packs, bill pay, gift recharge, e-voucher, reversal and status.
    /// </summary>
    public class SalesTests : AppTest
    {
        /// <summary>Dashboard tile RECHARGE, number and amount, Recharge: the IRIS offer list.</summary>
        void OpenOffers(string amount)
        {
            // Each test starts on the login page of a fresh app, so the helper logs in first.
            LogIn(Retailer, "1234");
            Phone.Tap("RECHARGE");
            Phone.Type("Mobile Number", Subscriber);
            Phone.Type("Amount", amount);
            Phone.Tap("Recharge");
        }

        /// <summary>A plain recharge of the amount as entered (the offer without bonus), confirmed.</summary>
        void Recharge(string amount)
        {
            OpenOffers(amount);
            // The row with no commission suffix is the plain offer for exactly the amount entered.
            Phone.Tap($"Recharge {amount} to {Subscriber}");
            Phone.Answer(true);
        }

        /// <summary>
        /// Last throws when no alert was shown, which fails the test.
        /// </summary>
        string LastAlert => Phone.Alerts.Last();

        /// <summary>
        /// Recharging 50 debits 1000 − 50 = 950 and records an RC transaction with bonus 0. The
        /// alert quotes the transaction id, and the app goes back to RechargePage.
        /// </summary>
        [Fact]
        public void RechargeSendsTheOfferForTheAmountEntered()
        {
            OpenOffers("50");
            Assert.IsType<ListNames>(Phone.CurrentPage);
            Assert.Contains("IRIS OFFERS", Phone.Screen());

            Phone.Tap($"Recharge 50 to {Subscriber}");
            Assert.Equal($"Confirm: Recharge {Subscriber} with 50?", Phone.PendingAlert);
            Phone.Answer(true);

            // Single also proves that opening the offer list recorded no transaction of its own.
            var t = Assert.Single(Server.Transactions);
            Assert.Equal(("RC", Retailer, Subscriber, 50L, 0L), (t.Type, t.User, t.Msisdn2, t.Amount, t.Bonus));
            Assert.Equal(950, User(Retailer).Balance);
            Assert.StartsWith($"Message: Recharge of 50 to {Subscriber} successful", LastAlert);
            Assert.Contains($"Txn ID {t.Id}", LastAlert);
            Assert.IsType<RechargePage>(Phone.CurrentPage);
        }

        [Fact]
        public void UpsellOfferCarriesItsOfferIdAndBonus()
        {
            OpenOffers("50");
            // For an entered 50 the list also offers 100 with a $4 commission, the upsell.
            Phone.Tap($"Recharge 100 to {Subscriber}, Commission: $4");
            Phone.Answer(true);

            // The server honours OFFERID and checks BONUS against the offer it made.
            var t = Assert.Single(Server.Transactions);
            Assert.Equal(("RC", 100L, 4L), (t.Type, t.Amount, t.Bonus));
            Assert.NotNull(t.OfferId);
            // 1000 − 100 + 4 = 896: the offer's bonus is credited along with the debit.
            Assert.Equal(1000 - 100 + 4, User(Retailer).Balance);
            Assert.Contains($"Offer {t.OfferId} bonus 4 credited", LastAlert);
        }

        /// <summary>
        /// The pack is sent as selector "102" and its price, 50, is debited: 1000 − 50 = 950.
        /// Recharge first lists a row for the pack, which must be tapped before the question comes
        /// up.
        /// </summary>
        [Fact]
        public void VasPackFromTheSideMenuIsDebitedItsPrice()
        {
            LogIn(Retailer, "1234");
            OpenFromMenu("VAS RECHARGE");
            Phone.Type("Mobile Number", Subscriber);
            Phone.Choose("Select Service", "Data");
            Phone.Choose("Select Pack", "Weekly 1GB (50)");
            Phone.Tap("Recharge");
            Phone.Tap($"Pack Weekly 1GB (50) to {Subscriber}");
            Assert.Equal($"Confirm: Buy pack Weekly 1GB (50) for {Subscriber}?", Phone.PendingAlert);
            Phone.Answer(true);

            var t = Assert.Single(Server.Transactions);
            Assert.Equal(("VAS", "102", Subscriber, 50L), (t.Type, t.Selector, t.Msisdn2, t.Amount));
            Assert.Equal(950, User(Retailer).Balance);
            Assert.StartsWith($"Message: VAS pack Weekly 1GB (50) for {Subscriber} successful", LastAlert);
        }

        /// <summary>
        /// Unlike VAS, Recharge here raises the question directly with no row to tap. Family TV
        /// goes out as selector "502" and costs 250, so 1000 − 250 = 750 remains.
        /// </summary>
        [Fact]
        public void DthPackIsDebitedItsPrice()
        {
            LogIn(Retailer, "1234");
            OpenFromMenu("DTH RECHARGE");
            Phone.Type("Subscriber Number", Subscriber);
            Phone.Choose("Select Provider", "Family TV (250)");
            Phone.Tap("Recharge");
            Phone.Answer(true);

            var t = Assert.Single(Server.Transactions);
            Assert.Equal(("DTH", "502", Subscriber, 250L), (t.Type, t.Selector, t.Msisdn2, t.Amount));
            Assert.Equal(750, User(Retailer).Balance);
            Assert.StartsWith($"Message: DTH pack Family TV (250) for {Subscriber} successful", LastAlert);
        }

        /// <summary>
        /// A PPB transaction for 120 leaves 1000 − 120 = 880.
        /// </summary>
        [Fact]
        public void BillPayDebitsTheAmount()
        {
            LogIn(Retailer, "1234");
            OpenFromMenu("BILL PAY");
            Phone.Type("Mobile Number", Subscriber);
            Phone.Type("Amount", "120");
            Phone.Tap("Pay");
            Phone.Answer(true);

            var t = Assert.Single(Server.Transactions);
            Assert.Equal(("PPB", Subscriber, 120L), (t.Type, t.Msisdn2, t.Amount));
            Assert.Equal(880, User(Retailer).Balance);
            Assert.StartsWith($"Message: Bill payment of 120 for {Subscriber} successful", LastAlert);
        }

        /// <summary>
        /// The gifter's name and number travel with the GRC transaction and come back in the alert.
        /// 30 is debited, leaving 970.
        /// </summary>
        [Fact]
        public void GiftRechargeRecordsTheGifter()
        {
            LogIn(Retailer, "1234");
            OpenFromMenu("GIFT RECHARGE");
            Phone.Type("Gifter Mobile Number", "911999888");
            Phone.Type("Gifter Name", "Ana Perez");
            Phone.Type("Receiver's Number", Subscriber);
            Phone.Type("Amount", "30");
            Phone.Tap("Recharge");
            Phone.Answer(true);

            var t = Assert.Single(Server.Transactions);
            Assert.Equal(("GRC", Subscriber, 30L, "Ana Perez", "911999888"), (t.Type, t.Msisdn2, t.Amount, t.GifterName, t.GifterMsisdn));
            Assert.Equal(970, User(Retailer).Balance);
            Assert.StartsWith($"Message: Gift recharge of 30 to {Subscriber} from Ana Perez 911999888 successful", LastAlert);
        }

        /// <summary>
        /// The server makes a 12-digit voucher PIN, and the app must show the same PIN in its
        /// alert. 20 is debited, leaving 980.
        /// </summary>
        [Fact]
        public void EVoucherShowsTheVoucherPin()
        {
            LogIn(Retailer, "1234");
            OpenFromMenu("E-VOUCHER");
            Phone.Type("Mobile Number", Subscriber);
            Phone.Type("Amount", "20");
            Phone.Tap("Buy Voucher");
            Phone.Answer(true);

            var t = Assert.Single(Server.Transactions);
            Assert.Equal(("EVD", Subscriber, 20L), (t.Type, t.Msisdn2, t.Amount));
            Assert.Matches("^[0-9]{12}$", t.VoucherPin);
            Assert.Contains($"Voucher PIN {t.VoucherPin}", LastAlert);
            Assert.Equal(980, User(Retailer).Balance);
        }

        /// <summary>
        /// After the recharge of 50 the balance is 950; the reversal credits the 50 back to 1000
        /// and marks the original transaction Reversed.
        /// </summary>
        [Fact]
        public void ReversalCreditsTheRechargeBackOnce()
        {
            Recharge("50");
            var rc = Server.Transactions.Single();
            OpenFromMenu("RECHARGE REVERSAL");
            Phone.Type("Mobile Number", Subscriber);
            Phone.Type("Transaction ID", rc.Id);
            Phone.Tap("Reverse");
            Phone.Answer(true);

            Assert.Equal(1000, User(Retailer).Balance);
            Assert.True(Server.Transactions.Single(t => t.Id == rc.Id).Reversed);
            Assert.StartsWith($"Message: Reversal of {rc.Id} successful. 50 credited back", LastAlert);

            // The same id again is refused and credits nothing more.
            Phone.Type("Mobile Number", Subscriber);
            Phone.Type("Transaction ID", rc.Id);
            Phone.Tap("Reverse");
            Phone.Answer(true);
            // Transactions is oldest first and the refused attempt added nothing, so Last is the
            // first reversal's record. That is why the count stays at two: the recharge and its
            // reversal.
            Assert.Equal($"Message: Transaction {rc.Id} is already reversed by {Server.Transactions.Last().Id}", LastAlert);
            Assert.Equal(1000, User(Retailer).Balance);
            Assert.Equal(2, Server.Transactions.Count);
        }

        /// <summary>
        /// The status reply names the transaction, the amount and the number first and ends with
        /// its state.
        /// </summary>
        [Fact]
        public void RechargeStatusShowsTheStateOfADoneRecharge()
        {
            Recharge("50");
            var rc = Server.Transactions.Single();
            OpenFromMenu("RECHARGE STATUS");
            Phone.Type("Transaction ID", rc.Id);
            Phone.Tap("Check Status");
            Phone.Answer(true);

            Assert.StartsWith($"Message: Transaction {rc.Id} recharge of 50 to {Subscriber}", LastAlert);
            Assert.EndsWith("Status successful", LastAlert);
        }

        /// <summary>
        /// Recharge checks the number before the amount: with only the amount typed, the number
        /// alert comes first. Typing "" then clears the amount. Gift recharge stops on the missing
        /// gifter's name even though every other field is filled.
        /// </summary>
        [Fact]
        public void EmptyRequiredFieldsStopWithTheirAlert()
        {
            LogIn(Retailer, "1234");
            Phone.Tap("RECHARGE");
            Phone.Type("Amount", "50");
            Phone.Tap("Recharge");
            Assert.Equal("Alert: Please enter the mobile number.", LastAlert);

            Phone.Type("Amount", "");
            Phone.Type("Mobile Number", Subscriber);
            Phone.Tap("Recharge");
            Assert.Equal("Alert: Please enter the amount.", LastAlert);
            Assert.IsType<RechargePage>(Phone.CurrentPage);

            OpenFromMenu("GIFT RECHARGE");
            Phone.Type("Gifter Mobile Number", "911999888");
            Phone.Type("Receiver's Number", Subscriber);
            Phone.Type("Amount", "30");
            Phone.Tap("Recharge");
            Assert.Equal("Alert: Please enter the gifter's name.", LastAlert);

            // Nothing was asked of the IRIS engine or the gateway, and nothing waits for an answer.
            Assert.Null(Phone.PendingAlert);
            // Offers stays empty only if the IRIS engine was never asked, and the gateway recorded
            // no sale.
            Assert.Empty(Server.State.Offers);
            Assert.Empty(Server.Transactions);
            Assert.Equal(1000, User(Retailer).Balance);
        }

        /// <summary>
        /// The offer list still opens for 1500. The refusal comes from the gateway at confirmation,
        /// and its message quotes the balance and the amount. No transaction is recorded and no
        /// money moves.
        /// </summary>
        [Fact]
        public void TooLittleBalanceShowsTheServerMessageAndDebitsNothing()
        {
            OpenOffers("1500");
            Phone.Tap($"Recharge 1500 to {Subscriber}");
            Phone.Answer(true);

            Assert.Equal("Message: Insufficient balance 1000 for 1500", LastAlert);
            Assert.Empty(Server.Transactions);
            Assert.Equal(1000, User(Retailer).Balance);
        }

        /// <summary>
        /// Both unknown ids get the server's not-found message. The app stays on the reversal page,
        /// and Phone.Errors shows that it handled these replies without an error.
        /// </summary>
        [Fact]
        public void UnknownTransactionIdsAnswerWithAnError()
        {
            LogIn(Retailer, "1234");
            OpenFromMenu("RECHARGE STATUS");
            Phone.Type("Transaction ID", "Z77");
            Phone.Tap("Check Status");
            Phone.Answer(true);
            Assert.Equal("Message: Transaction Z77 not found", LastAlert);

            OpenFromMenu("RECHARGE REVERSAL");
            Phone.Type("Mobile Number", Subscriber);
            Phone.Type("Transaction ID", "X9999");
            Phone.Tap("Reverse");
            Phone.Answer(true);
            Assert.Equal("Message: Transaction X9999 not found", LastAlert);

            Assert.IsType<RechargeReversePage>(Phone.CurrentPage);
            Assert.Empty(Phone.Errors);
            Assert.Equal(1000, User(Retailer).Balance);
        }

        [Fact]
        public void UnreachableServerLeavesEachSaleToTryAgain()
        {
            LogIn(Retailer, "1234");
            OpenFromMenu("VAS RECHARGE");
            // Both pages are opened while the server still answers, and DTH, opened last, is on
            // top. The Back below leaves it for the VAS page.
            OpenFromMenu("DTH RECHARGE");
            StopServer();

            Phone.Type("Subscriber Number", Subscriber);
            Phone.Choose("Select Provider", "Family TV (250)");
            TapAgainAfterNoReply("Recharge");

            Phone.Back();
            Phone.Type("Mobile Number", Subscriber);
            Phone.Choose("Select Service", "Data");
            Phone.Choose("Select Pack", "Weekly 1GB (50)");
            TapAgainAfterNoReply("Recharge");
            Assert.IsType<VASRechargePage>(Phone.CurrentPage);

            OpenFromMenu("RECHARGE");
            Phone.Type("Mobile Number", Subscriber);
            Phone.Type("Amount", "50");
            TapAgainAfterNoReply("Recharge");
            // Each TapAgainAfterNoReply adds one unreachable alert, and its second tap is answered
            // no, so three sales give exactly three.
            Assert.Equal(3, Phone.Alerts.Count(a => a == Unreachable));
        }

        [Fact]
        public void DeclinedConfirmationSendsNothing()
        {
            OpenOffers("50");
            Phone.Tap($"Recharge 50 to {Subscriber}");
            Phone.Answer(false);
            // The offer list stays, its offers not taken.
            Assert.IsType<ListNames>(Phone.CurrentPage);
            // Answering no keeps the offer list, and the server still holds both offers it made
            // for 50, the plain one and the upsell, none of them taken.
            Assert.Equal(2, Server.State.Offers.Count);

            OpenFromMenu("BILL PAY");
            Phone.Type("Mobile Number", Subscriber);
            Phone.Type("Amount", "120");
            Phone.Tap("Pay");
            Phone.Answer(false);

            // No alert starts with "Message:", so neither declined sale got a server reply. The
            // server recorded no transaction and the balance is unchanged.
            Assert.DoesNotContain(Phone.Alerts, a => a.StartsWith("Message:"));
            Assert.Empty(Server.Transactions);
            Assert.Equal(1000, User(Retailer).Balance);
        }
    }
}
