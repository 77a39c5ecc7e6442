/*
 * Runs a stock-return request: the user types a mobile number and an amount, and a button press
 * posts them with the stored credentials and device identifier through ExtApiRequestor.hitExtApi,
 * then shows the reply's message. If the reply's status is in propertyConfig.errorCodeList, the
 * stored credentials and token are deleted and the app restarts at MainPage. The constructor adds
 * a toolbar item only under the "ar" culture. That item either toggles a right-side slide menu or
 * pushes DashBoardPage. All texts, endpoint settings and flags come from one shared PropertyConfig
 * instance.
 */
using System;
using Newtonsoft.Json;
using dorsario._1.LocaleFiles;
using dorsario._1.Slideover;
using dorsario._1.ViewModel;
using Plugin.Connectivity;
using Xamarin.Forms;
using dorsario._1.Behaviors;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using SlideOverKit;

namespace dorsario._1.View.Hamburger
{
    public partial class ReturnStockPage : ContentPage,IMenuContainerPage
    {
        /// <summary>
        /// Starts as the constructor argument, but each button press overwrites it with
        /// storeService.UserName, and that stored name is what the request sends.
        /// </summary>
        string usermsisdn;
        /// <summary>
        /// The hamburger command calls these through ?., so an action that is not set is skipped.
        /// </summary>
        public System.Action HideMenuAction { get; set; }
        public System.Action ShowMenuAction { get; set; }

        /// <summary>
        /// Assigned only in the "ar" side-menu branch, which is the only branch that adds the
        /// command reading SlideMenu.IsShown.
        /// </summary>
        public SlideMenuView SlideMenu { get; set; }
        CommonUtils commonUtils = new CommonUtils();
        /// <summary>
        /// Serves as the page's BindingContext and supplies every label, alert text, endpoint value
        /// and error code used below.
        /// </summary>
        PropertyConfig propertyConfig = new PropertyConfig();
        public ReturnStockPage(string msisdn, string catcode, bool isLocatedSidemenu)
        {
            
            this.usermsisdn = msisdn;
            InitializeComponent();
            this.BindingContext = propertyConfig;
            string language = AppResources.Culture.Name;
            // Only an exact culture name of "ar" gets the toolbar items and loses the back button;
            // other cultures keep the default navigation bar.
            if (language.Equals("ar"))
            {
                NavigationPage.SetHasBackButton(this, false);
                

                if (isLocatedSidemenu)
                {
                    this.ToolbarItems.Add(new ToolbarItem
                    {
                        Text = propertyConfig.HamburgerName,
                        Icon = this.propertyConfig.HamburgerImage,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(() => {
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
                    // Created after the toolbar item, which is fine because the command reads
                    // SlideMenu only when it is tapped.
                    this.SlideMenu = new RightSideMasterPage(usermsisdn, catcode);
                }
                else
                {
                    // Without a side menu, the arrow pushes a new DashBoardPage onto the
                    // navigation stack on each tap.
                    this.ToolbarItems.Add(new ToolbarItem
                    {
                        Icon = this.propertyConfig.rightArrow,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(async () => await Navigation.PushAsync(new DashBoardPage(usermsisdn, catcode)))

                    });
                }
            }
            // Bound to the page instead of propertyConfig, so the indicator's bindings resolve
            // against page properties such as IsBusy.
            indicator.BindingContext = this;
        }
        async void OnButtonClicked(object button, EventArgs args)
        {
            Button sender = (Button)button;
            try
            {
                IDevice device = DependencyService.Get<IDevice>();
                ICredentialsService storeService = DependencyService.Get<ICredentialsService>();

                usermsisdn = storeService.UserName;

                string imei = device.GetIdentifier();

				


                string rechargeMsisdn = MobileNum.Text;
                string rechargeAmount = Amt.Text;
                string rechargePin = storeService.Password;
                // The hash field carries the same device identifier that is sent as IMEI.
                string MHASH = imei;
                string Token = storeService.Token;
                string langCode = propertyConfig.langCode;

                // These validation alerts come before the button is disabled, so the button stays
                // usable.
                if (String.IsNullOrEmpty(rechargeMsisdn))
                {
                    await this.DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupMobilNumMsg, propertyConfig.popupOk);
                    
                }
                else if (String.IsNullOrEmpty(rechargeAmount))
                {
                    await this.DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupAmtMsg, propertyConfig.popupOk);
                   
                }
                else
                {
                    var answer = true;
                    // Disabled before the optional confirmation dialog, so a second tap cannot
                    // start another request while the dialog or the call is pending.
                    sender.IsEnabled = false;
                    // When confirmation is not required, answer stays true and the request goes
                    // out at once.
                    if (propertyConfig.popupConfirmTxnReq)
                    {
                        answer = await this.DisplayAlert(propertyConfig.popupConfirmation, propertyConfig.popupConfirmTxnMsg, propertyConfig.popupYes, propertyConfig.popupNo);
                    }
                    if (answer)
                    {

                        if (CrossConnectivity.Current.IsConnected)
                        {
                            IsBusy = true;
                            string Ip = propertyConfig.ip;
                            string port = propertyConfig.port;
                            string url = propertyConfig.url;

                            // The two values the user typed are percent-escaped so that '&' or '='
                            // in them cannot break the key=value form.
                            string postData = "TYPE=RET&MSISDN=" + usermsisdn + "&IMEI=" + imei + "&MHASH=" + MHASH + "&TOKEN=" + Token + "&PIN=" + rechargePin
                                + "&MSISDN2=" + Uri.EscapeDataString(rechargeMsisdn) + "&AMOUNT=" + Uri.EscapeDataString(rechargeAmount) + "&LANGUAGE1=" + langCode + "&LANGUAGE2=" + langCode;

                            string result = await ExtApiRequestor.hitExtApi(Ip, port, url, postData, this);
                            // IsBusy is cleared and the button enabled before the reply is
                            // checked, so both are reset even when the reply is null or cannot be
                            // parsed.
                            IsBusy = false;
                            sender.IsEnabled = true;
                            if (result != null)
                            {
                                try
                                {
                                    sender.IsEnabled = true;
                                    // The reply is read as '&'-separated key=value pairs: index 2
                                    // holds the message and index 1 the status. For
                                    // "A=x&S=05&M=Done", "M=Done" gives "Done" and "S=05" gives
                                    // "05". Fewer than three parts, or a part without '=', throws
                                    // and goes to the inner catch.
                                    string[] responseParts = result.Split('&');

                                    string message = responseParts[2];
                                    string[] msgText = message.Split('=');
                                    message = msgText[1];

                                    // The inputs are cleared before the alert, so they are already
                                    // empty when the message appears.
                                    MobileNum.Text = "";
                                    Amt.Text = "";
                                    await this.DisplayAlert(propertyConfig.popupResponse, message, propertyConfig.popupOk);

                                    string[] errors =  propertyConfig.errorCodeList;
                                    string status = responseParts[1];
                                    string[] statusText = status.Split('=');
                                    status = statusText[1];
                                    // The forced logout runs only after the user dismisses the
                                    // message. Replacing MainPage drops the whole navigation
                                    // stack.
                                    if (errors.Contains(status))
                                    {
                                        storeService.DeleteCredentials();
                                        storeService.DeleteToken();
                                        Application.Current.MainPage = new NavigationPage(new MainPage());
                                    }
                                }
                                catch (Exception)
                                {
                                    // Parsing failures land here, and the user sees a generic
                                    // error response instead of the reply.
                                    sender.IsEnabled = true;
                                    MobileNum.Text = "";
                                    Amt.Text = "";
                                    await this.DisplayAlert(propertyConfig.popupError, propertyConfig.popupErrorResponse, propertyConfig.popupOk);
                                }

                            }
                       }
                        else
                        {
                            // With no connection, no request is made and IsBusy is never set.
                            sender.IsEnabled = true;
                            MobileNum.Text = "";
                            Amt.Text = "";
                            await this.DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupNoInterntMsg, propertyConfig.popupOk);
                        }



                    }
                    else
                    {
                        // A declined confirmation clears the inputs without showing any alert.
                        sender.IsEnabled = true;
                        MobileNum.Text = "";
                        Amt.Text = "";


                    }
                }

            }
            catch (Exception)
            {
                // IsBusy is reset here as well, because an exception from the request call skips
                // the reset that follows it.
                sender.IsEnabled = true;
                IsBusy = false;
                MobileNum.Text = "";
                Amt.Text = "";
                await this.DisplayAlert(propertyConfig.popupError, propertyConfig.popupGeneralError, propertyConfig.popupOk);
            }


        }
    }
}
