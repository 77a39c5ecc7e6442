/*
 * Implements a money-transfer form page: the user enters a recipient mobile number and an amount,
 * optionally confirms, and the page posts a TRF request through ExtApiRequestor, then shows the
 * server's message. The constructor binds the page to a PropertyConfig, which supplies texts,
 * endpoint settings and flags. Only for the "ar" culture does it replace the back button with a
 * toolbar item. OnButtonClicked re-reads the stored credentials and the device identifier on each
 * tap. The button is disabled once input passes validation and is re-enabled on every later path.
 * If the returned status is in the configured error list, stored credentials are cleared and the
 * app returns to MainPage.
 */
using Newtonsoft.Json;
using Plugin.Connectivity;
using dorsario._1.ViewModel;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dorsario._1.View.Hamburger
{
    public partial class TransferPage : ContentPage, SlideOverKit.IMenuContainerPage
    {
        private CommonUtils commonUtils = new CommonUtils();
        /// <summary>
        /// Serves as the page's BindingContext and as the source of all alert texts, the endpoint
        /// settings, the confirmation flag and the list of error codes.
        /// </summary>
        private PropertyConfig propertyConfig = new PropertyConfig();
        /// <summary>
        /// Starts as the constructor argument but is overwritten with the stored UserName on each
        /// button tap, so the request always uses the stored value.
        /// </summary>
        String usermsisdn;
        public TransferPage(String usermsisdn, String catcode,bool isLocatedSidemenu)
        {
            this.usermsisdn = usermsisdn;
            this.InitializeComponent();

            this.BindingContext = propertyConfig;

            var culture = LocaleFiles.AppResources.Culture.Name;
            // For any culture other than "ar", neither toolbar item is added and the default back
            // button stays.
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
                            // A single toolbar item toggles the menu; ShowMenuAction and
                            // HideMenuAction are invoked with ?., so nothing happens while they
                            // are unset.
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
                    // SlideMenu is assigned only in this branch and stays null when the page is
                    // not opened from the side menu.
                    SlideMenu = new Slideover.RightSideMasterPage(usermsisdn,catcode);
                }
                else
                {
                    ToolbarItems.Add(new ToolbarItem
                    {
                        Icon = propertyConfig.rightArrow,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(async () => await Navigation.PushAsync(new DashBoardPage(usermsisdn, catcode))),
                    });
                }
            }
            // Rebinds the indicator to the page itself, so its bindings resolve against page
            // properties such as IsBusy, not against PropertyConfig.
            indicator.BindingContext = this;
        }
        async void OnButtonClicked(object button, EventArgs args)
        {
            Button sender = (Button)button;
            try
            {
                var device = DependencyService.Get<IDevice>();
                var storeService = DependencyService.Get<ICredentialsService>();
                usermsisdn = storeService.UserName;
                String imei = device.GetIdentifier();
                String rechargeMsisdn = MobileNum.Text;
                String rechargeAmount = Amt.Text;
                String rechargePin = storeService.Password;
                // MHASH is sent with the same value as the device identifier.
                String MHASH = imei;
                String Token = storeService.Token;
                String langCode = propertyConfig.langCode;
                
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
                    // Defaults to true, so the transfer proceeds without asking when
                    // popupConfirmTxnReq is false.
                    bool answer = true;
                    sender.IsEnabled = false;

                    if(propertyConfig.popupConfirmTxnReq)
                    {
                        answer = await DisplayAlert(propertyConfig.popupConfirmation, propertyConfig.popupConfirmTxnMsg, propertyConfig.popupYes, propertyConfig.popupNo);
                    }
                    if (answer)
                    {
                        if (CrossConnectivity.Current.IsConnected)
                        {

                            this.IsBusy = true;
                            String Ip = propertyConfig.ip;
                            String port = propertyConfig.port;
                            String url = propertyConfig.url;
                            // Only MSISDN2 and AMOUNT are URI-escaped (for example "1 000" becomes
                            // "1%20000"); the other values are concatenated as they are.
                            var postData = "TYPE=TRF&MSISDN=" + usermsisdn + "&IMEI=" + imei + "&MHASH=" + MHASH + "&TOKEN=" + Token + "&PIN=" + rechargePin + "&MSISDN2=" + Uri.EscapeDataString(rechargeMsisdn) + "&AMOUNT=" + Uri.EscapeDataString(rechargeAmount) + "&LANGUAGE1=" + langCode + "&LANGUAGE2=" + langCode;
                            var result = await ExtApiRequestor.hitExtApi(Ip, port, url, postData,this);
                            // When result is null, the busy flag and the button are reset here,
                            // and the fields keep their text with no alert shown.
                            this.IsBusy = false;
                            sender.IsEnabled = true;
                            if (result != null)
                            {
                                try
                                {
                                    sender.IsEnabled = true;
                                    
                                    // Expects '&'-separated key=value pairs, with the status
                                    // second and the message third: for "R=1&STATUS=05&MSG=Done",
                                    // message becomes "Done" and status becomes "05". Too few
                                    // parts make the indexing throw, which the inner catch turns
                                    // into the error alert.
                                    var resultparams = result.Split('&');
                                    var message = resultparams[2];
                                    var msgText = message.Split('=');
                                    // Only the text between the first and second '=' is kept, so a
                                    // message that itself contains '=' is cut short.
                                    message = msgText[1];
                                    MobileNum.Text = "";
                                    Amt.Text = "";
                                    // The server message is shown before the status is checked, so
                                    // the user sees it even when the session is then ended.
                                    await DisplayAlert(propertyConfig.popupResponse, message, propertyConfig.popupOk);
                                     
                                    var errors = propertyConfig.errorCodeList;
                                   
                                    var status = resultparams[1];
                                     var statusText= status.Split('=');
                                    status = statusText[1];
                                    // A status in errorCodeList deletes the stored credentials and
                                    // token and replaces the whole navigation stack with a new
                                    // MainPage.
                                    if (errors.Contains(status))
                                    {
                                        storeService.DeleteCredentials();
                                        storeService.DeleteToken();
                                        Application.Current.MainPage = new NavigationPage(new MainPage()) ;
                                    }
                                }
                                catch (Exception)
                                {
                                    sender.IsEnabled = true;
                                    MobileNum.Text = "";
                                    Amt.Text = "";
                                    await DisplayAlert(propertyConfig.popupError, propertyConfig.popupErrorResponse, propertyConfig.popupOk);
                                }
                            }
                        }
                        else
                        {
                            sender.IsEnabled =true;
                            MobileNum.Text = "";
                            Amt.Text = "";
                            await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupNoInterntMsg, propertyConfig.popupOk);
                        }
                    }
                    else
                    {
                        sender.IsEnabled = true;
                        MobileNum.Text = "";
                        Amt.Text = "";
                    }
                }
            }
            catch (Exception)
            {
                // Catches failures from the dependency services, the alerts or the request, and
                // resets the busy flag, the button and both fields.
                sender.IsEnabled = true;
                this.IsBusy = false;
                MobileNum.Text = "";
                Amt.Text = "";
                await DisplayAlert(propertyConfig.popupError, propertyConfig.popupGeneralError, propertyConfig.popupOk);
            }
        }
        /// <summary>
        /// The IMenuContainerPage members; the two actions are never assigned in this class.
        /// </summary>
        public Action HideMenuAction { get; set; }
        public Action ShowMenuAction { get; set; }
        public SlideOverKit.SlideMenuView SlideMenu { get; set; }
    }
}
