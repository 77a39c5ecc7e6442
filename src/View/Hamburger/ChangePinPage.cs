/*
 * Changes the signed-in user's PIN. It checks three entry fields, may ask for confirmation, and
 * posts a form-encoded request through ExtApiRequestor.hitExtApi. The request carries the stored
 * user name, the device identifier and the token. The reply's message is shown, and its status can
 * replace the app's main page. When the locale is "ar", the constructor also adds a toolbar item
 * that toggles a slide menu built from the msisdn and category code passed in.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using dorsario._1.LocaleFiles;
using Newtonsoft.Json;
using dorsario._1.ViewModel;
using Plugin.Connectivity;
using System.Net;
using System.Net.Http;
using SlideOverKit;
using dorsario._1.Slideover;

namespace dorsario._1.View.Hamburger
{
    public partial class ChangePinPage : ContentPage , IMenuContainerPage
    {
        public Action HideMenuAction { set; get; }
        public Action ShowMenuAction { set; get; }
        /// <summary>
        /// Assigned only when the locale is "ar" and otherwise stays null; the toolbar command that
        /// reads IsShown exists only in that same case.
        /// </summary>
        public SlideMenuView SlideMenu { set; get; }
        PropertyConfig propertyConfig = new PropertyConfig();
        /// <summary>
        /// Read once when the page is created, so a later culture change does not affect this
        /// page's menu or message decoding.
        /// </summary>
        String locale = AppResources.Culture.Name;
        String userMsisdn = "";
        public ChangePinPage(String userMsisdn, String catcode)
        {
            this.userMsisdn = userMsisdn;
            InitializeComponent();
            // XAML bindings resolve against propertyConfig, except the indicator, which is rebound
            // to the page below.
            BindingContext = propertyConfig;
            if (locale.Equals("ar"))
            {
                ToolbarItems.Add(new ToolbarItem()
                {
                    Text = propertyConfig.HamburgerName,
                    Icon = propertyConfig.HamburgerImage,
                    Order = ToolbarItemOrder.Secondary,
                    Command = new Xamarin.Forms.Command(() =>
                    {
                        // The command reads SlideMenu at tap time, so assigning it after the
                        // toolbar item is added still works.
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
                SlideMenu = new dorsario._1.Slideover.RightSideMasterPage(userMsisdn, catcode);
            }
            // The indicator binds to the page rather than propertyConfig; the click handler sets
            // the page's IsBusy around the network call.
            indicator.BindingContext = this;
        }
        /// <summary>
        /// Validates the fields, sends the change-PIN request and acts on the reply. The button is
        /// the sender and is re-enabled on every path after it is disabled.
        /// </summary>
        async void OnButtonClicked(object button, EventArgs args)
        {
            Button sender = (Button)button;
            try
            {
                IDevice device = DependencyService.Get<IDevice>();
                ICredentialsService storeService = DependencyService.Get<ICredentialsService>();
                String imei = device.GetIdentifier();
                String msisdn = storeService.UserName;
                String roldPin = oldPin.Text;
                String rnewPin = newPin.Text;
                String rconfirmNewPin = confirmNewPin.Text;
                // The hash field is sent with the same value as the identifier.
                String MHASH = imei;
                String Token = storeService.Token;
                String langCode = propertyConfig.langCode;
                // Only the first empty field is reported, and the button is not yet disabled, so
                // the user can correct the field and tap again.
                if (string.IsNullOrEmpty(roldPin))
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupOldPinMsg, propertyConfig.popupOk);
                }
                else if (string.IsNullOrEmpty(rnewPin))
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupNewPinMsg, propertyConfig.popupOk);
                }
                else if (string.IsNullOrEmpty(rconfirmNewPin))
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupConfirmNewPinMsg, propertyConfig.popupOk);
                }
                else
                {
                    Boolean answer = true;
                    // Disabled before the optional confirmation dialog so repeated taps during the
                    // prompt or request are ignored.
                    sender.IsEnabled = false;
                    // Without the confirmation setting, answer stays true and the request goes
                    // ahead directly.
                    if (propertyConfig.popupConfirmTxnReq)
                    {
                        answer = await DisplayAlert(propertyConfig.popupConfirmation, propertyConfig.popupConfirmTxnMsg, propertyConfig.popupYes, propertyConfig.popupNo);
                    }
                    if (answer)
                    {
                        if (CrossConnectivity.Current.IsConnected)
                        {
                            IsBusy = true;
                            String Ip = propertyConfig.ip;
                            String port = propertyConfig.port;
                            String url = propertyConfig.url;
                            // Both language keys carry the same code.
                            String postData = "TYPE=C2SCPN" + "&MSISDN=" + msisdn + "&IMEI=" + imei + "&MHASH=" + MHASH + "&TOKEN=" + Token + "&OLDPIN=" + roldPin + "&NEWPIN=" + rnewPin + "&CONFIRMPIN=" + rconfirmNewPin + "&LANGUAGE1=" + langCode + "&LANGUAGE2=" + langCode;
                            String result = await ExtApiRequestor.hitExtApi(Ip, port, url, postData, this);
                            IsBusy = false;
                            // On a null result hitExtApi has shown its message; the fields stay
                            // filled for another try.
                            sender.IsEnabled = true;
                            if (result != null)
                            {
                                try
                                {
                                    sender.IsEnabled = true;
                                    // Expects '&'-separated key=value pairs with the status second
                                    // and the message third. For example,
                                    // "X=1&STATUS=200&MSG=Done" gives "200" and "Done". Only the
                                    // text between the first and second '=' of a pair is kept.
                                    String[] textValue = result.Split('&');
                                    String message = textValue[2];
                                    String[] msgText = message.Split('=');
                                    message = msgText[1];
                                    // Fields are cleared only after the reply splits far enough to
                                    // yield a message.
                                    oldPin.Text = "";
                                    newPin.Text = "";
                                    confirmNewPin.Text = "";
                                    if (locale.Equals("ar"))
                                    {
                                        // Only Arabic replies are URL-decoded; other locales show
                                        // the message as received.
                                        message = WebUtility.UrlDecode(message);
                                    }
                                    // The message is awaited before the status is read, so the
                                    // user sees it before any page change.
                                    await DisplayAlert(propertyConfig.popupResponse, message, propertyConfig.popupOk);
                                    String status = textValue[1];
                                    String[] statusText = status.Split('=');
                                    status = statusText[1];
                                    if (status.Equals("200"))
                                    {
                                        // A status of "200" restarts navigation at MainPage.
                                        Application.Current.MainPage = new NavigationPage(new MainPage());
                                    }
                                    var errors = propertyConfig.errorCodeList;
                                    // This check is not an else branch, so a status that is both
                                    // "200" and in the error list would also delete the stored
                                    // credentials and token.
                                    if (errors.Contains(status))
                                    {
                                        storeService.DeleteCredentials();
                                        storeService.DeleteToken();
                                        Application.Current.MainPage = new NavigationPage(new MainPage());
                                    }
                                }
                                catch (Exception)
                                {
                                    // Reached when the reply has fewer than three pairs or a pair
                                    // without '=', because the index lookups throw.
                                    sender.IsEnabled = true;
                                    oldPin.Text = "";
                                    newPin.Text = "";
                                    confirmNewPin.Text = "";
                                    await DisplayAlert(propertyConfig.popupError, propertyConfig.popupErrorResponse, propertyConfig.popupOk);
                                }
                            }

                        }
                        else
                        {
                            // With no connection, the request is not sent, and the fields are
                            // cleared before the alert.
                            sender.IsEnabled = true;
                            oldPin.Text = "";
                            newPin.Text = "";
                            confirmNewPin.Text = "";
                            await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupNoInterntMsg, propertyConfig.popupOk);
                        }
                    }
                    else
                    {
                        // The user declined the confirmation, so the fields are cleared silently
                        // and nothing is sent.
                        sender.IsEnabled = true;
                        oldPin.Text = "";
                        newPin.Text = "";
                        confirmNewPin.Text = "";
                    }
                }
            }
            catch (Exception)
            {
                // Any failure outside the reply parsing ends here. It restores the button, stops
                // the indicator and clears the fields before showing the general error.
                sender.IsEnabled = true;
                // Resets the busy state in case the failure happened while the request was in
                // flight.
                IsBusy = false;
                oldPin.Text = "";
                newPin.Text = "";
                confirmNewPin.Text = "";
                await DisplayAlert(propertyConfig.popupError, propertyConfig.popupGeneralError, propertyConfig.popupOk);

            }

        }
    }
}
