/*
 * Runs a PIN login screen. When the button is clicked, it checks the PIN field and connectivity,
 * then builds a form-encoded USRAUTH request from the phone-number entry handed over by the
 * calling page, the device identifier and the PIN, and sends it through ExtApiRequestor. The reply
 * is a list of key=value pairs separated by ampersands, and it is read by position, with the
 * second pair holding the status. On status 200 the returned token is stored, and the page then
 * either pushes NewUserPage or saves the credentials and replaces the main page with a dashboard
 * chosen by locale. Any other status shows a message taken from the reply.
 */
using System;
using System.Net;
using Plugin.Connectivity;
using dorsario._1.ViewModel;
using dorsario._1.View;
using dorsario._1.LocaleFiles;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;

namespace dorsario._1
{
   public partial class PinAuthPage : ContentPage
   {
        /// <summary>
        /// Entry owned by the calling page; its Text is read at click time, so it reflects whatever
        /// the field holds then.
        /// </summary>
        Entry etopMsisdn;

		/// <summary>
		/// Only the activity indicator binds to the page itself, so it can follow the page's
		/// IsBusy, while the rest of the page binds to propertyConfig.
		/// </summary>
		public PinAuthPage(Entry etopMsisdn)
		{
            this.etopMsisdn = etopMsisdn;
            InitializeComponent();
            BindingContext = propertyConfig;
            BackgroundColor = propertyConfig.loginScrens_Bg_Color;
            indicator.BindingContext = this;
		}

        /// <summary>
        /// Field initializers run before the constructor body, so this instance already exists when
        /// the constructor binds to it and reads its background colour.
        /// </summary>
        PropertyConfig propertyConfig = new PropertyConfig();

        /// <summary>
        /// The button is disabled only while the request is in flight; any exception outside the
        /// reply parsing ends in the general error popup.
        /// </summary>
        async void OnButtonClicked(object button, EventArgs args)
        {
            Button sender = (Button)button;
            try
            {
                string pinNumber = pin.Text;
                string msisdnNumber = etopMsisdn.Text;

                string langCode = propertyConfig.langCode;

                if (string.IsNullOrEmpty(pinNumber))
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupPinMsg, propertyConfig.popupOk);
                }
                else
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        // Disabling the sender stops repeated taps from starting a second request
                        // while the first is awaited.
                        sender.IsEnabled = false;
                        IDevice device = DependencyService.Get<IDevice>();
                        emptyLabel.IsVisible = false;
                        IsBusy = true;

                        string Ip = propertyConfig.ip;
                        string port = propertyConfig.port;
                        string url = propertyConfig.url;
                        string imei = device.GetIdentifier();
                        string MHASH = imei;
                        string locale = AppResources.Culture.Name;
                        // Pairs are joined in this fixed order, for example MSISDN 0911, PIN 1234
                        // and language en give
                        // TYPE=USRAUTH&MSISDN=0911&IMEI=id&MHASH=id&PIN=1234&LANGUAGE1=en.
                        string postData = "TYPE=" + "USRAUTH" + "&MSISDN=" + msisdnNumber + "&IMEI=" + imei + "&MHASH=" + MHASH + "&PIN=" + pinNumber + "&LANGUAGE1=" + langCode;
                        string result = await ExtApiRequestor.hitExtApi(Ip, port, url, postData, this);
                        IsBusy = false;
                        emptyLabel.IsVisible = true;

                        // When the requestor returns null the button is enabled again and no
                        // popup is shown here.
                        sender.IsEnabled = true;
                        if (result != null)
                        {
                            try
                            {
                                sender.IsEnabled = true;
                                // Parsing is positional: for k0=a&k1=200&k2=N&k3=5&k4=t the status
                                // is 200, the OTP flag N, catCode 5 and the token t. A shorter
                                // reply, or a pair without '=', throws here and is reported by the
                                // catch below.
                                string[] text = result.Split('&');

                                string status = text[1];
                                string[] statusText = status.Split('=');
                                status = statusText[1];

                                if (status.Equals("200"))
                                {
                                    string otp = text[2];
                                    string[] otpText = otp.Split('=');
                                    otp = otpText[1];

                                    string catCode = text[3];
                                    string[] catCodeText = catCode.Split('=');
                                    catCode = catCodeText[1];

                                    string Token = text[4];
                                    string[] tokenText = Token.Split('=');
                                    Token = tokenText[1];

                                    // The stored credentials and token are cleared before the new
                                    // token is saved under the phone number, so values from an
                                    // earlier login are not kept.
                                    ICredentialsService storeService = DependencyService.Get<ICredentialsService>();
                                    storeService.DeleteCredentials();
                                    storeService.DeleteToken();
                                    storeService.SaveToken(msisdnNumber, Token);
                                    // On "Y" the user goes to NewUserPage with the number and PIN,
                                    // and the credentials are not saved on this path.
                                    if (otp.Equals("Y"))
                                    {
                                        await Navigation.PushAsync(new NewUserPage(msisdnNumber,pinNumber));
                                    }
                                    else
                                    { 
                                        // On iOS the navigation stack is popped to the root before
                                        // the main page is replaced.
                                        if ((Device.OS == TargetPlatform.iOS))
                                            await Navigation.PopToRootAsync();
                                        storeService.SaveCredentials(msisdnNumber, pinNumber);
                                        // The Arabic locale gets DashBoardPage inside a
                                        // NavigationPage, and other locales get HamburgerMenu.
                                        if (locale.Equals("ar"))
                                        {
                                            Application.Current.MainPage = new NavigationPage(new DashBoardPage(msisdnNumber,catCode));
                                        }
                                        else
                                        {
                                            Application.Current.MainPage = new HamburgerMenu(msisdnNumber, catCode, false);
                                        }                                        
                                    }
                                }
                                else
                                {
                                    // The message is the value of the last pair among positions 2
                                    // to 4 that exists; for k0=a&k1=401&k2=Bad+PIN it is Bad+PIN.
                                    // A reply with only two pairs throws on this first index.
                                    string message = text[2];
                                    if (text.Length > 4)
                                    {
                                        message = text[4];
                                        string[] msgText = message.Split('=');
                                        message = msgText[1];
                                    }
                                    else if (text.Length > 3)
                                    {
                                        message = text[3];
                                        string[] msgText = message.Split('=');
                                        message = msgText[1];
                                    }
                                    else if (text.Length > 2)
                                    {
                                        message = text[2];
                                        string[] msgText = message.Split('=');
                                        message = msgText[1];
                                    }
                                    if (locale.Equals("ar"))
                                    {
                                        // Only for Arabic is the message URL-decoded, so Bad+PIN
                                        // becomes "Bad PIN"; other locales show the raw value.
                                        message = WebUtility.UrlDecode(message);
                                    }
                                    await DisplayAlert(propertyConfig.popupError, message, propertyConfig.popupOk);
                                }
                            }
                            catch (Exception e)
                            {
                                // The exception's own message is appended to the response error
                                // text.
                                sender.IsEnabled = true;
                                await DisplayAlert(propertyConfig.popupError, propertyConfig.popupErrorResponse + e.Message, propertyConfig.popupOk);
                            }
                        }
                    }
                    else
                    {
                        // No request is made when the device reports no connection.
                        sender.IsEnabled = true;
                        await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupNoInterntMsg, propertyConfig.popupOk);
                    }
                }
            }
            catch (Exception)
            {
                sender.IsEnabled = true;
                await DisplayAlert(propertyConfig.popupError, propertyConfig.popupGeneralError, propertyConfig.popupOk);
            }
            // Clears the busy indicator on every exit, including when an exception skips the reset
            // after the request.
            IsBusy = false;
        }
   }
}
