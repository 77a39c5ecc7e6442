/*
 * A page that queries the balance of another mobile number and shows the server's reply. When the
 * culture is Arabic, the constructor replaces the back button with a toolbar item: either a
 * hamburger that toggles the slide-over menu, or an arrow that opens the dashboard. On each tap,
 * OnButtonClicked reads the stored credentials and the device identifier, checks the entered
 * number, may ask for confirmation, and checks connectivity. It then posts a form string through
 * ExtApiRequestor.hitExtApi and parses the positional reply. A status found in errorCodeList
 * clears the stored login and restarts at MainPage.
 */
using System;
using System.Linq;
using System.Net;
using Xamarin.Forms;
using SlideOverKit;


using dorsario._1.ViewModel;


namespace dorsario._1.View.Hamburger
{
    public partial class OtherBalancePage : ContentPage,SlideOverKit.IMenuContainerPage
    {



        /// <summary>
        /// Called by the hamburger command through ?.Invoke, so a null action does nothing.
        /// </summary>
        public Action HideMenuAction { get; set; }
        public Action ShowMenuAction { get; set; }
        /// <summary>
        /// Assigned only in the Arabic side-menu branch, which is the only branch whose command
        /// reads it.
        /// </summary>
        public SlideMenuView SlideMenu { get; set; }
        private PropertyConfig propertyConfig = new PropertyConfig();
        private CommonUtils commonUtils = new CommonUtils();
        /// <summary>
        /// Read once when the page is built, so every locale check on this page uses the culture
        /// current at that time.
        /// </summary>
        private String locale = LocaleFiles.AppResources.Culture.Name;
        /// <summary>
        /// Replaced on every tap by the stored user name. The constructor parameter with the same
        /// name hides this field and only feeds the menu and dashboard.
        /// </summary>
        String msisdnNumber;
        public OtherBalancePage(String msisdnNumber,string catcode, bool isLocatedSidemenu)
        {
            InitializeComponent();
            BindingContext = propertyConfig;
            // Only the Arabic culture gets custom toolbar items; other cultures keep the default
            // back button and no items.
            if (locale.Equals("ar"))
            {
               NavigationPage.SetHasBackButton(this, false);
                if (isLocatedSidemenu == true)
                {
                    ToolbarItems.Add(new ToolbarItem
                    {
                        Text = propertyConfig.HamburgerName,

                        Icon = propertyConfig.HamburgerImage,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(() =>
                        {
                            if (SlideMenu.IsShown)
                                this.HideMenuAction?.Invoke();
                            else
                                this.ShowMenuAction?.Invoke();
                        })
                    });
                    SlideMenu = new Slideover.RightSideMasterPage( msisdnNumber,catcode);
                }
                else
                {
                    ToolbarItems.Add(new ToolbarItem
                    {
                        Icon = propertyConfig.rightArrow,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(async () => { await Navigation.PushAsync(new DashBoardPage(msisdnNumber,catcode)); })
                    });
                }

            }
            // Bindings on the indicator resolve against this page's own properties, such as
            // IsBusy, rather than propertyConfig.
            indicator.BindingContext = this;
        }

        async void OnButtonClicked(object button, EventArgs args)
        {
            // The cast sits outside the try, so a sender that is not a Button throws uncaught.
            Button sender = (Button)button;


            try
            {
                var device = DependencyService.Get<IDevice>();
                var storeService = DependencyService.Get<ICredentialsService>();

                msisdnNumber = storeService.UserName;
                // The same device identifier is sent both as IMEI and as MHASH.
                String imei = device.GetIdentifier();

                String userMsisdn = msisdnNumber;
                String rechargeMsisdn = MobileNum.Text;
                String rechargePin = storeService.Password;
                String MHASH = imei;
                String Token = storeService.Token;
                var langCode = propertyConfig.langCode;

                // Only null or empty text is rejected, so whitespace passes through.
                if (string.IsNullOrEmpty(rechargeMsisdn))
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupMobilNumMsg, propertyConfig.popupOk);
                }
                else
                {
                    // The button is disabled while the request is in flight so repeated taps
                    // cannot send a second request; every exit path enables it again.
                    sender.IsEnabled = false;
                    // Defaults to true so the request proceeds without a prompt when confirmation
                    // is not configured.
                    Boolean answer = true;
                    if (propertyConfig.popupConfirmTxnReq == true)
                    {
                        answer = await DisplayAlert(propertyConfig.popupConfirmation, propertyConfig.popupConfirmTxnMsg, propertyConfig.popupYes, propertyConfig.popupNo);
                    }

                    if (answer)
                    {

                        if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                        {

                            IsBusy = true;
                            var Ip = propertyConfig.ip;
                            var port = propertyConfig.port;
                            var url = propertyConfig.url;

                            // Fields are joined as key=value pairs with &, and langCode fills both
                            // language fields.
                            var postData = "TYPE=OTHERBALAN&MSISDN="
                              + userMsisdn + "&IMEI=" + imei + "&MHASH="
                              + MHASH + "&TOKEN=" + Token
                              + "&PIN=" + rechargePin + "&MSISDN2=" + rechargeMsisdn + "&LANGUAGE1=" + langCode + "&LANGUAGE2=" + langCode;
                            String result = await ExtApiRequestor.hitExtApi(Ip, port, url, postData, this);
                            IsBusy = false;
                            // A null result shows nothing more here (hitExtApi has shown its
                            // message) and the button is enabled again.
                            sender.IsEnabled = true;
                            if (result != null)
                            {
                                try
                                {
                                    sender.IsEnabled = true;
                                    // The reply is read by position: field 1 holds the status and
                                    // field 2 the message, each taken after its first '='. For
                                    // example, "R=1&STATUS=00&MSG=Done" gives status "00" and
                                    // message "Done". Too few fields throw and fall to the catch
                                    // below.
                                    var text = result.Split('&');
                                    var message = text[2];
                                    var msgText = message.Split('=');
                                    message = msgText[1];
                                    MobileNum.Text = "";
                                    if (locale.Equals("ar"))
                                    {
                                        // Only Arabic messages are URL-decoded; other cultures
                                        // show the text as received.
                                        message = WebUtility.UrlDecode(message);
                                    }
                                    // Awaited before the status check, so the user reads the
                                    // message before any logout.
                                    await DisplayAlert(propertyConfig.popupResponse, message, propertyConfig.popupOk);
                                    string[] errors = propertyConfig.errorCodeList;
                                    var status = text[1];
                                    var statusText = status.Split('=');
                                    status = statusText[1];
                                    // A listed status deletes the credentials and token, then
                                    // replaces the whole navigation stack with a fresh login page.
                                    if (errors.Contains(status))
                                    {
                                        storeService.DeleteCredentials();
                                        storeService.DeleteToken();

                                        Application.Current.MainPage = new NavigationPage(new MainPage());
                                    }
                                }
                                catch (Exception)
                                {
                                    // A reply that cannot be parsed clears the entry and shows a
                                    // generic response error.
                                    sender.IsEnabled = true;
                                    MobileNum.Text = "";
                                    await DisplayAlert(propertyConfig.popupError, propertyConfig.popupErrorResponse, propertyConfig.popupOk);
                                }
                            }
                        }
                        else
                        {
                            // Offline: nothing is sent and the entry is cleared.
                            sender.IsEnabled = true;
                            MobileNum.Text = "";
                            await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupNoInterntMsg, propertyConfig.popupOk);

                        }
                    }
                    else
                    {
                        // The user declined the confirmation, so the entry is cleared and nothing
                        // is sent.
                        sender.IsEnabled = true;
                        MobileNum.Text = "";
                    }

                }

            }
            catch (Exception)
            {
                // Resets IsBusy as well, because the failure may occur while a request is in
                // flight.
                sender.IsEnabled = true;
                IsBusy = false;
                MobileNum.Text = "";
                await DisplayAlert(propertyConfig.popupError, propertyConfig.popupGeneralError, propertyConfig.popupOk);
            }
        }
    }
}
