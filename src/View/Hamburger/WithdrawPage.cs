/*
 * Hosts a withdrawal form: the constructor sets up optional Arabic-only toolbar navigation, and
 * the button handler validates the two fields, optionally asks for confirmation, posts a
 * form-encoded request and shows the server's reply. Credentials, token and device identifier come
 * from dependency services at click time, not from the page. A status listed in
 * `propertyConfig.errorCodeList` wipes the stored credentials and resets the app to `MainPage`.
 */
using System;
using System.Linq;
using System.Net.Http;

using Xamarin.Forms;
using dorsario._1.ViewModel;
using Plugin.Connectivity;
using Plugin.Permissions.Abstractions;
using dorsario._1.LocaleFiles;
using SlideOverKit;
using dorsario._1.Slideover;
using Plugin.Permissions;

namespace dorsario._1.View.Hamburger
{
    public partial class WithdrawPage : ContentPage, IMenuContainerPage
    {
        CommonUtils commonUtils = new CommonUtils();
        PropertyConfig propertyConfig = new PropertyConfig();
        /// <summary>
        /// Set by the constructor, then overwritten from the stored user name on each button press.
        /// </summary>
        String usermsisdn;
        public System.Action HideMenuAction { get; set; }
        public System.Action ShowMenuAction { get; set; }
        /// <summary>
        /// Assigned only when the locale is "ar" and `isLocatedSidemenu` is true; otherwise it
        /// stays null.
        /// </summary>
        public SlideMenuView SlideMenu { get; set; }
        public WithdrawPage(String usermsisdn, string catcode, bool isLocatedSidemenu)
        {
            this.usermsisdn = usermsisdn;
            InitializeComponent();
            BindingContext = propertyConfig;
            var locale = AppResources.Culture.Name;
            // Only the "ar" culture hides the back button and adds a toolbar item. Every other
            // culture keeps the default navigation bar.
            if (locale.Equals("ar"))
            {

                NavigationPage.SetHasBackButton(this, false);
                if (isLocatedSidemenu)
                {
                    this.ToolbarItems.Add(new ToolbarItem
                    {
                        Text = propertyConfig.HamburgerName,
                        Icon = propertyConfig.HamburgerImage,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(() =>
                        {
                            // This command exists only in the branch that also creates `SlideMenu`
                            // below, so `SlideMenu` is set by the time a tap runs it.
                            if (SlideMenu.IsShown)
                            {
                                HideMenuAction?.Invoke();
                            }
                            else
                            {
                                ShowMenuAction?.Invoke();
                            }
                        })
                    });

                    SlideMenu = new dorsario._1.Slideover.RightSideMasterPage(usermsisdn, catcode);
                }
                else
                {
                    // Without the side menu, the arrow item pushes a fresh `DashBoardPage` onto
                    // the stack instead of popping back.
                    this.ToolbarItems.Add(new ToolbarItem
                    {
                        Icon = propertyConfig.rightArrow,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(async () =>
                       {
                        await Navigation.PushAsync(new DashBoardPage(usermsisdn, catcode));
                       })
                    });
                }
            }
            // Points the indicator's bindings at the page itself rather than at `propertyConfig`,
            // so they can follow the page's own `IsBusy`, which the handler toggles around the
            // request.
            indicator.BindingContext = this;
        }

        async void OnButtonClicked(object button, EventArgs args)
        {
            Button sender = (Button)button;
            try
            {
                IDevice device = DependencyService.Get<IDevice>();
                ICredentialsService storeService = DependencyService.Get<ICredentialsService>();
                // The stored user name takes precedence over the value passed to the constructor.
                usermsisdn = storeService.UserName;
                string imei = device.GetIdentifier();
                string rechargeMsisdn = MobileNum.Text;
                string rechargeAmount = Amt.Text;
                string rechargePin = storeService.Password;

                // `MHASH` carries the same device identifier already sent as `IMEI`.
                string MHASH = imei;

                string Token = storeService.Token;
                string langCode = propertyConfig.langCode;
                if (String.IsNullOrEmpty(rechargeMsisdn))
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupMobilNumMsg, propertyConfig.popupOk);
                }
                else if (String.IsNullOrEmpty(rechargeAmount))
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupAmtMsg, propertyConfig.popupOk);
                }
                else
                {
                    bool answer = true;
                    sender.IsEnabled = false;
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
                            // Only the typed number and amount are passed through
                            // `Uri.EscapeDataString`; the other values are concatenated as read.
                            String postData = "TYPE=WD&" + "MSISDN=" + usermsisdn + "&IMEI=" + imei + "&MHASH=" + MHASH + "&TOKEN=" + Token + "&PIN=" + rechargePin + "&MSISDN2=" + Uri.EscapeDataString(rechargeMsisdn) + "&AMOUNT=" + Uri.EscapeDataString(rechargeAmount) + "&LANGUAGE1=" + langCode + "&LANGUAGE2=" + langCode;

                            string result = await ExtApiRequestor.hitExtApi(Ip, port, url, postData, this);
                            IsBusy = false;
                            if (result != null)
                            {
                                try
                                {
                                    sender.IsEnabled = true;
                                    // The reply is read as `&`-separated `key=value` pairs, with
                                    // status at index 1 and message at index 2. For example,
                                    // "A=x&ST=05&MSG=Done" gives status "05" and message "Done". A
                                    // shorter reply throws and lands in the inner catch.
                                    string[] resp = result.Split('&');
                                    string message = resp[2];
                                    string[] msgText = message.Split('=');
                                    message = msgText[1];
                                    // Both inputs are cleared before the message is shown,
                                    // whatever the status turns out to be.
                                    MobileNum.Text = "";
                                    Amt.Text = "";
                                    await DisplayAlert(propertyConfig.popupResponse, message, propertyConfig.popupOk);
                                    string[] errors = propertyConfig.errorCodeList;
                                    string status = resp[1];
                                    string[] statusText = status.Split('=');
                                    status = statusText[1];
                                    // A status found in the configured list deletes the stored
                                    // credentials and token. It then replaces the whole navigation
                                    // stack with a new `MainPage`, so the user must sign in again.
                                    if (errors.Contains(status))
                                    {
                                        storeService.DeleteCredentials();
                                        storeService.DeleteToken();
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
                            await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupNoInterntMsg, propertyConfig.popupOk);
                        }
                    }
                    sender.IsEnabled = true;
                }
            }
            catch (Exception)
            {
                // Any failure outside the reply parsing, such as a missing dependency service,
                // restores the button and clears `IsBusy` before showing the generic error.
                sender.IsEnabled = true;
                IsBusy = false;
                await DisplayAlert(propertyConfig.popupError, propertyConfig.popupGeneralError, propertyConfig.popupOk);
            }
        }
    }
}
