/*
 * Lets the user enter a transaction ID and look up its recharge status through an external API.
 * The constructor stores the MSISDN, binds the page to a PropertyConfig. For Arabic culture, it
 * swaps the back button for a toolbar item that either toggles a right-side slide menu or opens
 * the dashboard. OnButtonClicked checks the input, can ask for confirmation, checks connectivity
 * and posts form-encoded data through ExtApiRequestor.hitExtApi. It then parses the '&'-separated
 * key=value reply, shows its message and, for listed status codes, clears stored credentials and
 * returns to MainPage.
 */
using Newtonsoft.Json;
using dorsario._1.Behaviors;
using dorsario._1.LocaleFiles;
using dorsario._1.Slideover;
using dorsario._1.ViewModel;
using SlideOverKit;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dorsario._1.View.Hamburger
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RechargeStatusPage : ContentPage, IMenuContainerPage
    {
        CommonUtils commonUtils = new CommonUtils();
        PropertyConfig propertyConfig = new PropertyConfig();
        /// <summary>
        /// Used both in the request body and when building the slide menu or dashboard page.
        /// </summary>
        String usermsisdn;
        public Action HideMenuAction { get; set; }
        public Action ShowMenuAction { get; set; }
        public SlideMenuView SlideMenu { get; set; }
        public RechargeStatusPage(String msisdn, String catcode, bool isLocatedSidemenu)
        {
            this.usermsisdn = msisdn;
            InitializeComponent();
            BindingContext = propertyConfig;

            String locale = AppResources.Culture.Name;

            // Only the "ar" culture gets these toolbar items; other cultures keep the default
            // navigation bar.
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
                        Command = new Command(() =>
                        {
                            // SlideMenu is assigned after this item is added, but the command only
                            // runs on tap, once the constructor has finished. The null-conditional
                            // invokes do nothing if the show or hide actions were never assigned.
                            if (SlideMenu.IsShown)
                                HideMenuAction?.Invoke();
                            else
                                ShowMenuAction?.Invoke();
                        })
                    });
                    SlideMenu = new RightSideMasterPage(usermsisdn, catcode);
                }
                else
                {
                    ToolbarItems.Add(new ToolbarItem { Icon = propertyConfig.rightArrow, Order = ToolbarItemOrder.Primary, Command = new Command(async () => await Navigation.PushAsync(new DashBoardPage(usermsisdn, catcode))) });
                }

            }
            // The indicator binds to the page instead of propertyConfig, so it can follow the
            // IsBusy value toggled in OnButtonClicked.
            indicator.BindingContext = this;
        }


        async void OnButtonClicked(object sender, EventArgs args)
        {
            try
            {
                //Getting the IMEI Number of the device
                IDevice device = DependencyService.Get<IDevice>();
                String imei = device.GetIdentifier();
                ICredentialsService storeService = DependencyService.Get<ICredentialsService>();
                var TxnID = TxnId.Text;
                var pin = storeService.Password;
                // MHASH carries the same device identifier as IMEI.
                var MHASH = imei;
                String Token = storeService.Token;
                var langCode = propertyConfig.langCode;

                if (String.IsNullOrEmpty(TxnID))
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupTxnidMsg, propertyConfig.popupOk);
                }
                else
                {
                    // Defaults to true so the request goes ahead without a prompt when
                    // popupConfirmTxnReq is false.
                    var answer = true;
                    if (propertyConfig.popupConfirmTxnReq)
                    {
                        answer = await DisplayAlert(propertyConfig.popupConfirmation, propertyConfig.popupConfirmTxnMsg, propertyConfig.popupYes, propertyConfig.popupNo);
                    }

                    if (answer)
                    {
                        if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                        {
                            this.IsBusy = true;
                            string Ip = propertyConfig.ip;
                            var port = propertyConfig.port;
                            var url = propertyConfig.url;

                            // Only TxnID is URI-escaped; the other values are concatenated as they
                            // are.
                            var postData = "TYPE=RS&MSISDN=" + usermsisdn + "&IMEI=" + imei + "&MHASH=" + MHASH + "&TOKEN=" + Token + "&PIN=" + pin + "&TXNID=" + Uri.EscapeDataString(TxnID) + "&LANGUAGE1=" + langCode;
                            String result = await ExtApiRequestor.hitExtApi(Ip, port, url, postData, this);
                            // IsBusy is reset here when hitExtApi returns. If it throws, the outer
                            // catch resets it and shows the general error.
                            this.IsBusy = false;
                            // A null result ends the handler with no message to the user.
                            if (result != null)
                            {
                                try
                                {
                                    // The reply must hold at least three '&'-separated parts, with
                                    // the status second and the message third. For example
                                    // "A=x&S=05&M=Done" gives message "Done" and status "05".
                                    // Fewer parts or a part with no '=' throws
                                    // IndexOutOfRangeException, and the inner catch turns that
                                    // into popupErrorResponse.
                                    string[] responseParts = result.Split('&');

                                    string message = responseParts[2];
                                    // Only the text between the first and second '=' is kept, so
                                    // "M=a=b" shows just "a".
                                    string[] msgText = message.Split('=');
                                    message = msgText[1];
                                    // The field is cleared and the message shown before the status
                                    // is checked, so the user sees the reply even when a logout
                                    // follows.
                                    TxnId.Text = "";
                                    await DisplayAlert(propertyConfig.popupResponse, message, propertyConfig.popupOk);

                                    var errors = propertyConfig.errorCodeList;
                                    var status = responseParts[1];
                                    var statusText = status.Split('=');
                                    status = statusText[1];
                                    // A status found in errorCodeList deletes the stored password
                                    // and token and replaces the whole navigation stack with a
                                    // fresh MainPage.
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
                }
            }
            catch (Exception)
            {
                // Covers failures outside the inner parsing block, such as a failing API call, so
                // the busy indicator is not left on.
                this.IsBusy = false;
                await DisplayAlert(propertyConfig.popupError, propertyConfig.popupGeneralError, propertyConfig.popupOk);
            }
        }
    }
}
