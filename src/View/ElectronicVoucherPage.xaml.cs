/*
 * Sends an electronic voucher recharge from the signed-in user to another mobile number. The
 * constructor binds the page to a PropertyConfig instance. When the culture is "ar", it also hides
 * the back button and adds a toolbar item that either toggles a slide-over menu or pushes the
 * dashboard. On button click, the handler validates the number and amount fields, may ask for
 * confirmation, checks connectivity, then posts an ampersand-joined key=value string through
 * ExtApiRequestor.hitExtApi. The reply's second and third pairs are read as status and message. A
 * status found in the configured error list clears stored credentials and returns to MainPage.
 */
using System;
using Xamarin.Forms;
using dorsario._1.ViewModel;
using System.Linq;
using dorsario._1.Behaviors;
using dorsario._1.LocaleFiles;
using Plugin.Connectivity;
using System.Net;
using SlideOverKit;

namespace dorsario._1.View
{
    public partial class ElectronicVoucherPage : ContentPage, IMenuContainerPage
    {
        /// <summary>
        /// Captured once when the page is built, so later language checks use the culture active at
        /// that moment.
        /// </summary>
        string locale = AppResources.Culture.Name;
        /// <summary>
        /// Set by the constructor but overwritten with the stored user name on every click, so
        /// requests always use the credential store's value.
        /// </summary>
        string msisdnNumber;

        /// <summary>
        /// The toolbar command invokes these through null-conditional calls, so tapping does
        /// nothing if they are unset.
        /// </summary>
        public Action HideMenuAction { get; set; }
        public Action ShowMenuAction { get; set; }
        public SlideMenuView SlideMenu { get; set; }
        CommonUtils commonUtils = new CommonUtils();
        PropertyConfig propertyConfig = new PropertyConfig();

        public ElectronicVoucherPage(string msisdnNumber, string catcode, bool isLocatedSidemenu)
        {
            this.msisdnNumber = msisdnNumber;
            InitializeComponent();
            // Set after InitializeComponent so the XAML bindings resolve against the same
            // propertyConfig the handler reads.
            this.BindingContext = propertyConfig;

            if (locale.Equals("ar"))
            {
                NavigationPage.SetHasBackButton(this, false);
                if (isLocatedSidemenu)
                {
                    ToolbarItems.Add(new ToolbarItem
                    {
                        Text = propertyConfig.HamburgerName,
                        Icon = propertyConfig.HamburgerImage,
                        Order = ToolbarItemOrder.Secondary,
                        Command = new Command(() =>
                        {
                            // SlideMenu is assigned just after this item is added, but the command
                            // only runs on tap, so it is already set by then.
                            if (SlideMenu.IsShown)
                            {
                                HideMenuAction?.Invoke();
                            }
                            else
                            {
                                ShowMenuAction?.Invoke();
                            }
                        }),
                    });
                    SlideMenu = new Slideover.RightSideMasterPage(msisdnNumber, catcode);
                }
                else
                {
                    ToolbarItems.Add(new ToolbarItem
                    {
                        Icon = propertyConfig.rightArrow,
                        Order = ToolbarItemOrder.Secondary,
                        Command = new Command(async () => await Navigation.PushAsync(new DashBoardPage(msisdnNumber, catcode))),
                    });
                }
            }
            // Bound to the page itself so the indicator can follow the page's IsBusy flag.
            indicator.BindingContext = this;
        }

        async void OnButtonClicked(object sender, EventArgs args)
        {
            try
            {
                IDevice device = DependencyService.Get<IDevice>();
                ICredentialsService storeService = DependencyService.Get<ICredentialsService>();
                this.msisdnNumber = storeService.UserName;
                string imei = device.GetIdentifier();
                string userMsisdn = msisdnNumber;
                string rechargeMsisdn = MobileNum.Text;
                string rechargeAmount = Amt.Text;
                string rechargePin = storeService.Password;
                // MHASH carries the same device identifier as IMEI.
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
                    // Defaults to true so the request proceeds without a prompt when confirmation
                    // is not configured.
                    Boolean answer = true;
                    if (propertyConfig.popupConfirmTxnReq)
                    {
                        answer = await DisplayAlert(propertyConfig.popupConfirmation, propertyConfig.popupConfirmTxnMsg, propertyConfig.popupYes, propertyConfig.popupNo);
                    }

                    if (answer)
                    {
                        if (CrossConnectivity.Current.IsConnected)
                        {
                            // Set before awaiting the request. It is cleared right after the call
                            // returns and in the outer catch if the call throws.
                            IsBusy = true;
                            string Ip = propertyConfig.ip;
                            string port = propertyConfig.port;
                            string url = propertyConfig.url;
                            // Only the recipient number and amount pass through UrlEncode; the
                            // other values are concatenated as read.
                            string postData = "TYPE=EVD&MSISDN=" + userMsisdn + "&IMEI=" + imei + "&MHASH=" + MHASH + "&TOKEN=" + Token + "&PIN=" + rechargePin +
                                    "&MSISDN2=" + WebUtility.UrlEncode(rechargeMsisdn) + "&AMOUNT=" + WebUtility.UrlEncode(rechargeAmount) + "&LANGUAGE1=" + langCode + "&LANGUAGE2=" + langCode + "&SELECTOR=1";

                            var result = await ExtApiRequestor.hitExtApi(Ip, port, url, postData, this);

                            IsBusy = false;
                            // A null result ends the handler silently, leaving the entered fields
                            // in place.
                            if (result != null)
                            {
                                try
                                {
                                    
                                    // For a reply such as "A=1&S=00&M=Done", response[1] gives
                                    // status "00" and response[2] gives message "Done". Fewer than
                                    // three parts, or a part without '=', throws and is handled by
                                    // the catch below.
                                    string[] response = result.Split('&');

                                    string message = response[2];
                                    string[] msgText = message.Split('=');
                                    message = msgText[1];

                                    // The fields are cleared only after the message was extracted,
                                    // so a malformed reply keeps the user's input.
                                    MobileNum.Text = "";
                                    Amt.Text = "";

                                    if (locale.Equals("ar"))
                                    {
                                        // Only the Arabic layout URL-decodes the message; other
                                        // locales show it as received.
                                        message = WebUtility.UrlDecode(message);

                                    }
                                    await DisplayAlert(propertyConfig.popupResponse, message, propertyConfig.popupOk);

                                    // The error-code check runs only after the user dismisses the
                                    // response alert.
                                    string[] errors = propertyConfig.errorCodeList;
                                    string status = response[1];
                                    string[] statusText = status.Split('=');
                                    status = statusText[1];

                                    if (errors.Contains(status))
                                    {
                                        storeService.DeleteCredentials();
                                        storeService.DeleteToken();
                                        // Replacing MainPage discards this page's navigation
                                        // stack, forcing a fresh login.
                                        Application.Current.MainPage = new NavigationPage(new MainPage());

                                    }

                                }
                                catch (Exception)
                                {
                                    // IsBusy was already cleared before parsing, so this path only
                                    // reports the bad reply.
                                    await DisplayAlert(propertyConfig.popupError, propertyConfig.popupErrorResponse, propertyConfig.popupOk);
                                    return;
                                }
                            }
                        }
                        else
                        {
                           await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupNoInterntMsg, propertyConfig.popupOk);
                        }
                    }
                }
            }
            catch (Exception){
                // Reset here because an exception from hitExtApi would skip the earlier reset and
                // leave the indicator running.
                IsBusy = false;
                await DisplayAlert(propertyConfig.popupError, propertyConfig.popupGeneralError, propertyConfig.popupOk);
            }
        }
    }
}
