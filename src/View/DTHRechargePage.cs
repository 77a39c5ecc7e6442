/*
 * Lets a user pick a DTH product and enter a number to recharge. It sends the request as a
 * form-encoded string through ExtApiRequestor and shows the reply. The constructor fills the
 * picker from the product dictionary's keys and keeps the matching value in selector whenever the
 * choice changes. OnButtonClicked checks the number and the choice, asks for confirmation if
 * configured, and builds the request from stored credentials, the device identifier and selector.
 * A reply status listed in errorCodeList clears the stored credentials and returns to MainPage.
 * For the Arabic culture the back button is replaced by a toolbar item that either toggles a
 * right-side slide menu or opens the dashboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using dorsario._1.ViewModel;
using dorsario._1.LocaleFiles;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System.Net.Http;
using SlideOverKit;
using dorsario._1.Slideover;

namespace dorsario._1.View
{
    public partial class DTHRechargePage : ContentPage, IMenuContainerPage
    {
        CommonUtils commonUtils = new CommonUtils();
        PropertyConfig propertyConfig = new PropertyConfig();
        /// <summary>
        /// userMsisdn starts as the constructor argument, which the side menu and dashboard
        /// navigation capture, but OnButtonClicked overwrites it from the credentials store before
        /// each request.
        /// </summary>
        string userMsisdn, catCode;

        public DTHRechargePage() { }

        /// <summary>
        /// Holds the dictionary value for the last picked product and is sent as SELECTOR; it is
        /// not cleared when the picker is reset to -1.
        /// </summary>
        string selector;
        public DTHRechargePage(string userMsisdn, Dictionary<string, string> productSelector, string catcode, bool isLocatedSidemenu)
        {
            this.userMsisdn = userMsisdn;
            this.catCode = catcode;

            InitializeComponent();
            BindingContext = propertyConfig;

            // Only the exact culture name "ar" gets the custom toolbar; any other culture keeps
            // the default back button and no toolbar items.
            var culture = AppResources.Culture.Name;
            if (culture.Equals("ar"))
            {
                NavigationPage.SetHasBackButton(this, false);

                if (isLocatedSidemenu)
                {
                    ToolbarItems.Add(new ToolbarItem
                    {
                        Text = propertyConfig.HamburgerName,
                        Icon = propertyConfig.HamburgerImage,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(() =>
                        {
                            // The handlers are invoked null-conditionally, so a tap does nothing
                            // until the menu actions have been assigned.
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

                    SlideMenu = new RightSideMasterPage(userMsisdn, catcode);
                }
                else
                {
                    ToolbarItems.Add(new ToolbarItem
                    {
                        Icon = propertyConfig.rightArrow,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(async () => await Navigation.PushAsync(new DashBoardPage(userMsisdn, catcode)))
                    });
                }
            }


            // Keys and Values of the same Dictionary enumerate in the same order, so picker index
            // n lines up with Values.ElementAt(n) in the handler below.
            foreach (string product in productSelector.Keys)
            {
                picker.Items.Add(product);
            }



            picker.SelectedIndexChanged += (sender, args) =>
            {
                // A reset to -1 also raises this event; the guard keeps ElementAt from being
                // called with a negative index.
                if (picker.SelectedIndex >= 0)
                {
                    selector = productSelector.Values.ElementAt(picker.SelectedIndex);
                }
            };

            // Points the indicator at the page rather than propertyConfig, so its bindings resolve
            // against page properties such as IsBusy, which is set around the request.
            indicator.BindingContext = this;
        }

        async void OnButtonClicked(object sender, EventArgs args)
        {
            try
            {
                IDevice device = DependencyService.Get<IDevice>();
                ICredentialsService storeService = DependencyService.Get<ICredentialsService>();


                userMsisdn = storeService.UserName;
                string imei = device.GetIdentifier();

                string rechargeMsisdn = MobileNum.Text;
                string rechargePin = storeService.Password;

                // The same device identifier is sent in both the IMEI and MHASH fields.
                string MHASH = imei;
                string Token = storeService.Token;
                string langCode = propertyConfig.langCode;


                if (string.IsNullOrEmpty(rechargeMsisdn))
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupMobilNumMsg, propertyConfig.popupOk);
                }
                else if (picker.SelectedIndex == -1)
                {
                    // This check also ensures selector is never sent stale after a reset, because
                    // a reset leaves SelectedIndex at -1 until a new product is picked.
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupProductMsg, propertyConfig.popupOk);
                }
                else
                {
                    ((Button)sender).IsEnabled = false; //to stop multiple clicks on button



                    // Defaults to true, so when popupConfirmTxnReq is off the request goes ahead
                    // with no prompt.
                    bool answer = true; // if confirmation popup is off 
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
                            // Only the typed number is URL-escaped; a character such as '&' or '='
                            // in the PIN or token would split into extra fields. AMOUNT is a fixed
                            // placeholder because for this type the product is chosen by SELECTOR.
                            string postData = "TYPE=DTH" + "&MSISDN=" + userMsisdn + "&IMEI=" + imei + "&MHASH=" + MHASH + "&TOKEN=" + Token + "&PIN=" + rechargePin + "&MSISDN2=" + Uri.EscapeDataString(rechargeMsisdn) + "&AMOUNT=VAS_BLNK_AMT" + "&SELECTOR=" + selector + "&LANGUAGE1=" + langCode + "&LANGUAGE2=" + langCode;

                            string result = await ExtApiRequestor.hitExtApi(Ip, port, url, postData, this);

                            // The button is re-enabled after the call whether or not a result came
                            // back.
                            IsBusy = false;
                            ((Button)sender).IsEnabled = true;

                            // On a null result hitExtApi has shown its message; the form stays
                            // filled for another try.
                            if (result != null)
                            {
                                try
                                {

                                    ((Button)sender).IsEnabled = true;
                                    picker.SelectedIndex = -1; //to reset picker value
                                    MobileNum.Text = "";

                                    // The reply is read by position: field 1 is the status and
                                    // field 2 the message, each as name=value. For
                                    // "a=x&s=05&m=Done", status is "05" and message is "Done". A
                                    // reply with fewer than three fields, or a field without '=',
                                    // throws and lands in the inner catch.
                                    string[] responseParts = result.Split('&');
                                    string message = responseParts[2];
                                    string[] msgText = message.Split('=');
                                    message = msgText[1];

                                    MobileNum.Text = "";
                                    // The message is shown before the status is checked, so the
                                    // user sees the server's text even when the session is about
                                    // to be ended.
                                    await DisplayAlert(propertyConfig.popupResponse, message, propertyConfig.popupOk);


                                    string[] errors = propertyConfig.errorCodeList;
                                    string status = responseParts[1];
                                    string[] statusText = status.Split('=');
                                    status = statusText[1];
                                    if (errors.Contains(status))
                                    {
                                        // Clearing both credentials and token before replacing
                                        // MainPage means the new login page starts with nothing
                                        // stored.
                                        storeService.DeleteCredentials();
                                        storeService.DeleteToken();
                                        Application.Current.MainPage = new NavigationPage(new MainPage());
                                    }
                                }
                                catch (Exception)
                                {
                                    ((Button)sender).IsEnabled = true;
                                    picker.SelectedIndex = -1;
                                    MobileNum.Text = "";
                                    // Only failures while parsing the reply reach this handler, so
                                    // the user gets the response-error text rather than the
                                    // general one.
                                    await DisplayAlert(propertyConfig.popupError, propertyConfig.popupErrorResponse, propertyConfig.popupOk);
                                }
                            }
                        }
                        else
                        {
                            ((Button)sender).IsEnabled = true;
                            picker.SelectedIndex = -1;
                            MobileNum.Text = "";
                            await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupNoInterntMsg, propertyConfig.popupOk);
                        }
                    }
                    else
                    {
                        ((Button)sender).IsEnabled = true;
                        // A declined confirmation only resets the form; no request is sent and no
                        // alert is shown.
                        picker.SelectedIndex = -1;
                        MobileNum.Text = "";
                    }

                }
            }
            catch (Exception)
            {
                ((Button)sender).IsEnabled = true;
                // IsBusy is cleared here because the exception may come from inside the request,
                // after it was set to true.
                IsBusy = false;
                picker.SelectedIndex = -1;
                MobileNum.Text = "";
                await DisplayAlert(propertyConfig.popupError, propertyConfig.popupGeneralError, propertyConfig.popupOk);

            }
        }



        public Action HideMenuAction { get; set; }

        public Action ShowMenuAction { get; set; }

        /// <summary>
        /// Assigned only in the Arabic side-menu case; otherwise it stays null.
        /// </summary>
        public SlideMenuView SlideMenu { get; set; }
    }
}
