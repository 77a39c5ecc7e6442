/*
 * Lets a signed-in user reverse a recharge: they enter a subscriber number and a transaction id,
 * and the page posts both to an external API and shows the reply. The constructor sets the toolbar
 * only for the Arabic culture, either a menu toggle or an arrow back to the dashboard.
 * OnButtonClicked checks the input, optionally asks for confirmation and checks connectivity. It
 * then sends a form-encoded request with the stored credentials and parses the reply. Certain
 * status codes sign the user out.
 */
using dorsario._1.LocaleFiles;
using dorsario._1.ViewModel;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using SlideOverKit;

namespace dorsario._1.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RechargeReversePage : ContentPage, IMenuContainerPage
    {
        string userMsisdn;
        public Action HideMenuAction { get; set; }
        public Action ShowMenuAction { get; set; }
        public SlideMenuView SlideMenu { get; set; }
        CommonUtils commonUtils = new CommonUtils();
        PropertyConfig propertyConfig = new PropertyConfig();
        public RechargeReversePage(string userMsisdn, string catcode, bool isLocatedSidemenu)
        {
            this.userMsisdn = userMsisdn;
            InitializeComponent();
            // Bindings in the page's XAML resolve against this PropertyConfig instance, the same
            // one that supplies alert texts and request settings below.
            BindingContext = propertyConfig;
            var currentCul = AppResources.Culture.Name;
            // For any other culture no toolbar item is added and the default back button stays.
            if (currentCul.Equals("ar"))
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
                            // SlideMenu is only assigned in this same branch, so this command
                            // always finds it set.
                            if (SlideMenu.IsShown)
                            {
                                // Hide menu
                                HideMenuAction?.Invoke();
                            }
                            else
                            {
                                // Show menu
                                ShowMenuAction?.Invoke();
                            }
                        })
                    });
                    SlideMenu = new Slideover.RightSideMasterPage(userMsisdn, catcode);
                }
                else
                {
                    this.ToolbarItems.Add(new ToolbarItem
                    {
                        Icon = propertyConfig.rightArrow,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(async () => await Navigation.PushAsync(new DashBoardPage(userMsisdn, catcode)))
                    });
                }
            }

            // The indicator binds to the page itself rather than to propertyConfig, so its
            // bindings see page properties such as IsBusy, which is toggled around the request.
            this.indicator.BindingContext = this;
        }

        /// <summary>
        /// As an async void handler, any exception escaping here could not be awaited, so the whole
        /// body sits in a try whose catch shows a general error.
        /// </summary>
        async void OnButtonClicked(object sender, EventArgs args)
        {
            try
            {
                IDevice device = DependencyService.Get<IDevice>();
                ICredentialsService storeService = DependencyService.Get<ICredentialsService>();
                // The stored user name replaces the number passed to the constructor, so the
                // request always uses the current stored account.
                userMsisdn = storeService.UserName;
                var imei = device.GetIdentifier();
                var msisdnNumber = userMsisdn;
                var rechargeMsisdn = subMobileNum.Text;
                var rctxnId = txnId.Text;
                var rechargePin = storeService.Password;
                // MHASH carries the same device identifier as IMEI.
                var MHASH = imei;
                var Token = storeService.Token;
                var langCode = propertyConfig.langCode;

                // Only one missing field is reported per click, the mobile number first.
                if (string.IsNullOrEmpty(rechargeMsisdn))
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupMobilNumMsg, propertyConfig.popupOk);
                }
                else if (String.IsNullOrEmpty(rctxnId))
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupTxnidMsg, propertyConfig.popupOk);
                }
                else
                {
                    var answer = true;
                    // When no confirmation is configured, answer stays true and the request goes
                    // ahead.
                    if (propertyConfig.popupConfirmTxnReq)
                    {
                        answer = await DisplayAlert(propertyConfig.popupConfirmation, propertyConfig.popupConfirmTxnMsg, propertyConfig.popupYes, propertyConfig.popupNo);
                    }

                    if (answer)
                    {
                        if (CrossConnectivity.Current.IsConnected)
                        {
                            IsBusy = true;
                            var Ip = propertyConfig.ip;
                            var port = propertyConfig.port;
                            var url = propertyConfig.url;
                            // Only the two user-typed values are percent-escaped; the stored
                            // values and the language code are inserted as they are.
                            string postData = "TYPE=RCREV&MSISDN=" + msisdnNumber + "&IMEI=" + imei + "&MHASH=" + MHASH + "&TOKEN=" + Token + "&PIN=" + rechargePin + "&MSISDN2=" + Uri.EscapeDataString(rechargeMsisdn) + "&TXNID=" + Uri.EscapeDataString(rctxnId) + "&LANGUAGE1=" + langCode + "&LANGUAGE2=" + langCode;

                            string result = await ExtApiRequestor.hitExtApi(Ip, port, url, postData, this);
                            // If hitExtApi throws, the outer catch resets IsBusy and shows the
                            // general error.
                            IsBusy = false;
                            // A null result ends the handler silently; IsBusy has already been
                            // cleared.
                            if (result != null)
                            {
                                try
                                {
                                    // The reply is read by position. For "a=1&b=E05&c=Done",
                                    // response[2] is "c=Done", so the message is "Done", and
                                    // response[1] gives status "E05". Fewer than three parts, or a
                                    // part without '=', throws and reaches the inner catch.
                                    string[] response = result.Split('&');
                                    string msg = response[2];
                                    string[] msgText = msg.Split('=');
                                    string message = msgText[1];
                                    // The inputs are cleared and the message shown before the
                                    // status is parsed. A bad status field therefore gives the
                                    // response popup followed by the error popup.
                                    subMobileNum.Text = "";
                                    txnId.Text = "";
                                    await DisplayAlert(propertyConfig.popupResponse, message, propertyConfig.popupOk);

                                    string[] errors = propertyConfig.errorCodeList;
                                    string statusField = response[1];
                                    string[] statusText = statusField.Split('=');
                                    string status = statusText[1];
                                    // A listed status signs the user out by removing the stored
                                    // credentials and token. It then replaces the app root with a
                                    // fresh login navigation stack, discarding this page.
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
                            // Without a connection no request is made and IsBusy is never set.
                            await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupNoInterntMsg, propertyConfig.popupOk);
                        }
                    }
                }
            }
            catch (Exception)
            {
                IsBusy = false;
                await DisplayAlert(propertyConfig.popupError, propertyConfig.popupGeneralError, propertyConfig.popupOk);
            }
        }
    }
}
