/*
 * Shows a bill-payment form that takes a target mobile number and an amount, checks them, may ask
 * for confirmation, and posts a PPB request through ExtApiRequestor.hitExtApi. The user name,
 * password, token and device identifier are read from DependencyService when the button is
 * clicked. The reply is split on '&' and '=': the value of the third pair is shown to the user,
 * and the value of the second pair is compared with errorCodeList to decide whether to delete the
 * credentials and return to MainPage. IsBusy drives the activity indicator.
 */
using SlideOverKit;
using System;
using System.Linq;
using dorsario._1.LocaleFiles;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using dorsario._1.Behaviors;
using dorsario._1.ViewModel;
using dorsario._1.Slideover;
using ExtApiRequestor = dorsario._1.ViewModel.ExtApiRequestor;
using CommonUtils = dorsario._1.ViewModel.CommonUtils;

namespace dorsario._1.View
{
    public partial class BillPayPage : ContentPage, IMenuContainerPage
    {

        CommonUtils commonUtils = new CommonUtils();
        /// <summary>
        /// Acts as the binding context and also supplies every alert text, flag, language code and
        /// server address used below.
        /// </summary>
        private readonly PropertyConfig propertyConfig = new PropertyConfig();
        string msisdnNumber;
        /// <summary>
        /// Read once when the page is built, so a later change of culture does not affect this
        /// page.
        /// </summary>
        string locale = AppResources.Culture.Name;

        public Action HideMenuAction { set; get; }
        public Action ShowMenuAction { set; get; }
        public SlideMenuView SlideMenu { set; get; }


        public BillPayPage(string msisdnNumber, string catcode, bool isLocatedSidemenu)
        {
            this.msisdnNumber = msisdnNumber;
            InitializeComponent();
            BindingContext = propertyConfig;

            // Only an "ar" culture name changes the toolbar. Other locales keep the default back
            // button and get no toolbar items.
            if (locale.Equals("ar"))
            {
                NavigationPage.SetHasBackButton(this, false);
                
                if (isLocatedSidemenu)
                {
                    ToolbarItems.Add(new ToolbarItem
                    {
                        Text = propertyConfig.HamburgerName,
                        Icon = propertyConfig.HamburgerImage,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(() => {
                            // SlideMenu is assigned at the end of this branch, before any tap can
                            // run this command, so it is set by the time this runs.
                            if (this.SlideMenu.IsShown)
                            {
                                this.HideMenuAction?.Invoke();
                            }
                            else
                            {
                                this.ShowMenuAction?.Invoke();
                            }
                        })
                    });
                    // SlideMenu is assigned only in this branch. In every other case it stays
                    // null.
                    SlideMenu = new RightSideMasterPage(msisdnNumber, catcode);
                }
                else
                {
                    // Pushes a new DashBoardPage onto the stack rather than popping back to an
                    // earlier one.
                    ToolbarItems.Add(new ToolbarItem
                    {
                        Icon = propertyConfig.rightArrow,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(async () => await Navigation.PushAsync(new DashBoardPage(msisdnNumber, catcode)))
                    });
                }
            }

            // Only the indicator is bound to the page itself, so it follows the page's IsBusy
            // while the other bindings use propertyConfig.
            indicator.BindingContext = this;
        }

        async void OnButtonClicked(object sender, EventArgs args)
        {
            try
            {
                IDevice device = DependencyService.Get<IDevice>(DependencyFetchTarget.GlobalInstance);
                var storeService = DependencyService.Get<ICredentialsService>(DependencyFetchTarget.GlobalInstance);
                // Replaces the number passed to the constructor with the stored user name. The
                // constructor value is used only for the menu and the dashboard.
                msisdnNumber = storeService.UserName;
                string imei = device.GetIdentifier();
                string userMsisdn = msisdnNumber;
                string rechargeMsisdn = MobileNum.Text;
                string rechargeAmount = Amt.Text;
                string rechargePin = storeService.Password;
                string MHASH = imei;
                string Token = storeService.Token;
                string langCode = propertyConfig.langCode;

                if (string.IsNullOrEmpty(rechargeMsisdn))
                {
                    await DisplayAlert(propertyConfig.popupAlert , propertyConfig.popupMobilNumMsg, propertyConfig.popupOk);
                }
                else if (string.IsNullOrEmpty(rechargeAmount))
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupAmtMsg, propertyConfig.popupOk);
                }
                else
                {
                    // Starts as true, so when popupConfirmTxnReq is false the request goes ahead
                    // without asking.
                    var answer = true;
                    if(propertyConfig.popupConfirmTxnReq)
                    {
                         answer = await DisplayAlert(propertyConfig.popupConfirmation, propertyConfig.popupConfirmTxnMsg, propertyConfig.popupYes, propertyConfig.popupNo);
                    }
                    if (answer)
                    {
                        if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                        {
                            IsBusy = true;
                            string Ip = propertyConfig.ip;
                            string port = propertyConfig.port;
                            string url = propertyConfig.url;

                            // The number and amount are URL-encoded, but the other fields are
                            // appended as they stand.
                            string postData = "TYPE=PPB&MSISDN=" + userMsisdn + "&IMEI=" + imei + "&MHASH=" + MHASH + "&TOKEN=" + Token + "&PIN=" + rechargePin + "&MSISDN2=" + System.Net.WebUtility.UrlEncode(rechargeMsisdn) + "&AMOUNT=" + System.Net.WebUtility.UrlEncode(rechargeAmount) + "&SELECTOR=1&LANGUAGE1=" + langCode;
                            // The page is passed along with the request data.
                            var result = await ExtApiRequestor.hitExtApi(Ip, port, url, postData,this);
                            // If hitExtApi throws, the outer catch resets IsBusy.
                            IsBusy = false;

                            // A null result shows no message and leaves the form as it is.
                            if (result != null)
                            {
                                try
                                {
                                    // For a reply "A=1&STATUS=05&MSG=Done", responseParts[2] is
                                    // "MSG=Done", so message becomes "Done", and status later
                                    // becomes "05". Any text after a second '=' in a pair is
                                    // dropped. A reply with fewer than three pairs, or a pair
                                    // without '=', throws here and goes to the inner catch.
                                    string[] responseParts = result.Split('&');
                                    string message = responseParts[2];
                                    String[] msgText = message.Split('=');
                                    message = msgText[1];
                                    // Both fields are cleared before the status is read, whether
                                    // or not the reply reports an error.
                                    MobileNum.Text = "";
                                    Amt.Text = "";
                                    if(locale.Equals("ar"))
                                    {
                                        // The message is URL-decoded only for the Arabic locale.
                                        // Other locales show it as received.
                                        message = System.Net.WebUtility.UrlDecode(message);
                                    }
                                    await DisplayAlert(propertyConfig.popupResponse, message, propertyConfig.popupOk);

                                    //Check for invalid session cases
                                    var errors = propertyConfig.errorCodeList;
                                    var status = responseParts[1];
                                    String[] statusText = status.Split('=');
                                    status = statusText[1];

                                    // The status must match an entry in errorCodeList exactly. On
                                    // a match the stored credentials and token are deleted.
                                    if (errors.Contains(status))
                                    {
                                        storeService.DeleteCredentials();
                                        storeService.DeleteToken();
                                        // Replacing MainPage discards the whole current navigation
                                        // stack, including this page.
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
                }
            }
            catch (Exception)
            {
                // Any failure outside the inner try, including one thrown by hitExtApi, ends here,
                // so the indicator is cleared before the general error alert is shown.
                IsBusy = false;
                await DisplayAlert(propertyConfig.popupError, propertyConfig.popupGeneralError, propertyConfig.popupOk);
            }
        }
    }
}
