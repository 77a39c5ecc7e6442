/*
 * Lets the user ask an external API for three reports (stock balance, last transfer and recent
 * transfers) and shows each reply in alert dialogs. Each button handler builds an ampersand-joined
 * query from the stored MSISDN, device identifier, stored token and PIN, and language code. It
 * disables its button, awaits GetReport, then re-enables it. GetReport can ask for confirmation,
 * checks connectivity, posts the query and parses the reply. A status found in the configured
 * error list wipes stored credentials and returns to MainPage.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net;
using dorsario._1.ViewModel;
using Plugin.Connectivity;
using System.Linq;
using System.Text.RegularExpressions;

namespace dorsario._1.View.Hamburger
{
    public partial class ReportsPage : ContentPage, SlideOverKit.IMenuContainerPage
    {
        CommonUtils commonUtils = new CommonUtils();
        PropertyConfig propertyConfig = new PropertyConfig();
        private string usermsisdn;
        private string catcode;
        private ICredentialsService storeService = DependencyService.Get<ICredentialsService>();
        /// <summary>
        /// Read once when the page is built, so a later culture change does not affect this page;
        /// every Arabic-specific branch below compares against it.
        /// </summary>
        string locale = LocaleFiles.AppResources.Culture.Name;

        public ReportsPage(string msisdn, string catcode, bool isLocatedSidemenu)
        {
            usermsisdn = msisdn;
            this.catcode = catcode;
            InitializeComponent();
            BindingContext = propertyConfig;

            // Equals needs the exact name "ar", so a regional name such as "ar-SA" takes the
            // default path and keeps the standard back button.
            if (locale.Equals("ar"))
            {
                NavigationPage.SetHasBackButton(this, false);
                // The flag picks between a hamburger item that toggles a right-side slide menu and
                // an arrow item that pushes DashBoardPage.
                if (isLocatedSidemenu)
                {
                    this.ToolbarItems.Add(new ToolbarItem { Text = propertyConfig.HamburgerName, Icon = propertyConfig.HamburgerImage, Order = ToolbarItemOrder.Primary,
                    Command = new Command(() =>
                    {
                        // SlideMenu is assigned below, before any tap can run this command; the
                        // null-conditional invokes do nothing if the menu actions were never set.
                        if (this.SlideMenu.IsShown)
                        {
                            this.HideMenuAction?.Invoke();
                        }
                        else
                        {
                            this.ShowMenuAction?.Invoke();
                        }
                    })});
                    SlideMenu = new Slideover.RightSideMasterPage(usermsisdn, catcode);
                }
                else
                {
                    this.ToolbarItems.Add(new ToolbarItem { Icon = propertyConfig.rightArrow, Order = ToolbarItemOrder.Primary,
                    Command = new Command(async () => await Navigation.PushAsync(new DashBoardPage(usermsisdn, catcode))) });
                }
            }

            // The page itself becomes the indicator's binding source, so its bindings resolve
            // against the page, whose IsBusy GetReport toggles, rather than against
            // propertyConfig.
            indicator.BindingContext = this;
        }

        public Action HideMenuAction { get; set; }
        public Action ShowMenuAction { get; set; }
        public SlideOverKit.SlideMenuView SlideMenu { get; set; }

        async void OnStockBalanceClicked(object button, EventArgs args)
        {
            Button sender = (Button)button;
            IDevice device = DependencyService.Get<IDevice>();
            string imei = device.GetIdentifier();
            string rechargePin = storeService.Password;
            // MHASH carries the same value as IMEI; both fields are sent.
            string MHASH = imei;
            string Token = storeService.Token;
            string langCode = propertyConfig.langCode;

            // Disabling blocks a second tap while the request is pending. GetReport catches
            // request and parsing failures, so normally the button is re-enabled afterwards.
            sender.IsEnabled = false;
            // TYPE selects the report; the other fields are joined as key=value pairs separated by
            // '&'.
            string postData = "TYPE=C2SBAL&MSISDN=" + usermsisdn + "&IMEI=" + imei + "&MHASH=" + MHASH + "&TOKEN=" + Token + "&PIN=" + rechargePin + "&LANGUAGE1=" + langCode;
            await GetReport(postData, false);
            sender.IsEnabled = true;
        }

        async void OnLastTxnClicked(object button, EventArgs args)
        {
            Button sender = (Button)button;
            IDevice device = DependencyService.Get<IDevice>();
            string imei = device.GetIdentifier();
            string rechargePin = storeService.Password;
            string MHASH = imei;
            string Token = storeService.Token;
            string langCode = propertyConfig.langCode;

            sender.IsEnabled = false;
            string postData = "TYPE=C2SLASTTRF&MSISDN=" + usermsisdn + "&IMEI=" + imei + "&MHASH=" + MHASH + "&TOKEN=" + Token + "&PIN=" + rechargePin + "&LANGUAGE1=" + langCode;
            await GetReport(postData, false);
            sender.IsEnabled = true;
        }

        async void OnLast5TxnClicked(object button, EventArgs args)
        {
            Button sender = (Button)button;
            IDevice device = DependencyService.Get<IDevice>();
            string imei = device.GetIdentifier();
            string rechargePin = storeService.Password;
            string MHASH = imei;
            string Token = storeService.Token;

            sender.IsEnabled = false;
            string langCode = propertyConfig.langCode;
            string postData = "TYPE=C2SLASXTRF&MSISDN=" + usermsisdn + "&IMEI=" + imei + "&MHASH=" + MHASH + "&TOKEN=" + Token + "&PIN=" + rechargePin + "&LANGUAGE1=" + langCode;
            // Passing true sends the reply through the multi-line formatting path in GetReport.
            await GetReport(postData, true);
            sender.IsEnabled = true;
        }

        /// <summary>
        /// isDailyReport only changes how the reply text is displayed; status checking and logout
        /// handling are the same for all three reports.
        /// </summary>
        async System.Threading.Tasks.Task GetReport(string postData, bool isDailyReport) {
            try
            {
                bool answer = true;
                // Without the confirmation setting, answer stays true and the request goes out
                // directly; if the user declines, nothing is sent and no message appears.
                if (propertyConfig.popupConfirmTxnReq)
                {
                    answer = await DisplayAlert(propertyConfig.popupConfirmation, propertyConfig.popupConfirmTxnMsg, propertyConfig.popupYes, propertyConfig.popupNo);
                }
                if (answer)
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        IsBusy = true;

                        string Ip = propertyConfig.ip;
                        string port = propertyConfig.port;
                        string url = propertyConfig.url;

                        string result = await ExtApiRequestor.hitExtApi(Ip, port, url, postData, this);

                        // IsBusy is reset right after the request. If hitExtApi throws, the
                        // outer catch resets it and shows the general error.
                        IsBusy = false;
                        // A null result ends the method silently. The reply is read by position.
                        // For example, "A=1&S=7&M=Bal 10" gives part 2 "M=Bal 10" and then the
                        // text "Bal 10". Missing parts throw and reach the inner catch.
                        if (result != null)
                        {
                            try
                            {
                                string[] responseParts = result.Split('&');
                                var message = responseParts[2];
                                string[] msgText = message.Split('=');
                                // Only the text between the first and second '=' is kept, so a
                                // message that itself contains '=' is cut short.
                                message = msgText[1];
                                if (locale.Equals("ar"))
                                {
                                    // Only Arabic replies are URL-decoded; other messages are
                                    // shown as received.
                                    message = WebUtility.UrlDecode(message);
                                }
                                if (!isDailyReport)
                                {
                                    await DisplayAlert(propertyConfig.popupResponse, message, propertyConfig.popupOk);
                                }
                                else
                                {
                                    string finalMsg = "";
                                    if (!locale.Equals("ar"))
                                    {
                                        // The pattern is a literal comma-space. For example, "T1
                                        // 10, T2 20" becomes "T1 10" and "T2 20" on separate
                                        // lines, each followed by a newline.
                                        string[] msgSplit = Regex.Split(message, ", ");
                                        for (int i = 0; i < msgSplit.Length; i++)
                                        {
                                            finalMsg += msgSplit[i];
                                            finalMsg += System.Environment.NewLine;
                                        }
                                    }
                                    else
                                    {
                                        await DisplayAlert(propertyConfig.popupResponse, message, propertyConfig.popupOk);
                                        // In this pattern '.' matches any character, so the
                                        // character before each comma is removed. "a.,b" splits
                                        // into "a" and "b", but "x,y" splits into "" and "y".
                                        string[] msgSplit = Regex.Split(message, ".,");
                                        for (int i = 0; i < msgSplit.Length; i++)
                                        {
                                            finalMsg += msgSplit[i];
                                            finalMsg += System.Environment.NewLine;
                                        }
                                    }
                                    // On the Arabic path the user sees two dialogs: the raw
                                    // message first, then this line-split version.
                                    await DisplayAlert(propertyConfig.popupResponse, finalMsg, propertyConfig.popupOk);
                                }
                                var errors = propertyConfig.errorCodeList;
                                // The status comes from the second reply part. For example, "S=7"
                                // gives "7", which is checked only after the message has been
                                // shown.
                                var status = responseParts[1];
                                var statusText = status.Split('=');
                                status = statusText[1];
                                if (errors.Contains(status))
                                {
                                    storeService.DeleteCredentials();
                                    storeService.DeleteToken();
                                    // Replacing MainPage discards the whole navigation stack, so
                                    // the user cannot navigate back to this page after the logout.
                                    Application.Current.MainPage = new NavigationPage(new MainPage());
                                }
                            }
                            catch (Exception)
                            {
                                await DisplayAlert(propertyConfig.popupError, propertyConfig.popupErrorResponse, propertyConfig.popupOk);
                            }
                        }
                    }
                    else
                    {
                        // When offline nothing is sent and IsBusy is never set.
                        await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupNoInterntMsg, propertyConfig.popupOk);
                    }
                }
            } catch (Exception)
            {
                // This catch is reached by request failures and by failures of the dialogs above,
                // but not by parsing errors, which the inner catch handles.
                IsBusy = false;
                await DisplayAlert(propertyConfig.popupError, propertyConfig.popupGeneralError, propertyConfig.popupOk);
            }
        }
    }
}
