/*
 * Registers a user with an external API from a page that takes an OTP typed by the user plus the
 * MSISDN and PIN handed to its constructor. On the button click, the handler checks the OTP and
 * connectivity, sends the values as one ampersand-joined form string with the device identifier
 * and stored token, and parses the reply by position. On status 200 it saves the MSISDN and PIN
 * and replaces the app's main page; every other outcome re-enables the button and mostly shows an
 * alert.
 */
using Newtonsoft.Json;
using dorsario._1.ViewModel;
using Plugin.Connectivity;
using dorsario._1.LocaleFiles;
using System;
using Xamarin.Forms;

namespace dorsario._1.View
{
    public partial class NewUserPage : ContentPage
    {
        private string msisdnNumber;
        private string pinNumber;
        private PropertyConfig propertyConfig = new PropertyConfig();
        public NewUserPage(string msisdnNumber, string pinNumber)
        {
            this.msisdnNumber = msisdnNumber;
            this.pinNumber = pinNumber;
            InitializeComponent();
			BindingContext = propertyConfig;
            // The indicator gets the page as its context, unlike the rest of the page, which reads
            // propertyConfig; IsBusy set in the handler is a page property.
            indicator.BindingContext = this;
			BackgroundColor = propertyConfig.loginScrens_Bg_Color;
		}
        async void OnButtonClicked(object button, EventArgs args)
        {
            Button sender = (Button)button;
            try
            {

                string usermsisdn = msisdnNumber;
                string otp = otpvalue.Text;
                string langCode = propertyConfig.langCode;
                // An empty OTP only shows an alert; the button was never disabled, so it stays
                // usable.
                if (string.IsNullOrEmpty(otp))
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupOtpMsg, propertyConfig.popupOk);
                }
                else
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        // The button stays disabled while the request is awaited, so it can't be
                        // tapped again until a result or error re-enables it.
                        sender.IsEnabled = false;
                        emptyLabel.IsVisible = false;
                        IsBusy = true;
                        IDevice device = DependencyService.Get<IDevice>();
                        ICredentialsService storeService = DependencyService.Get<ICredentialsService>();
                        string imei = device.GetIdentifier(); // Uniquely identifies the device
                        string mhash = imei;

                        string Token = storeService.Token;

                        string Ip = propertyConfig.ip;
                        string port = propertyConfig.port;
                        string url = propertyConfig.url;
                        string postData = "TYPE=USRREGREQ&MSISDN=" + usermsisdn + "&IMEI=" + imei + "&MHASH=" + mhash + "&TOKEN=" + Token + "&OTP=" + otp + "&PIN=" + pinNumber + "&LANGUAGE1=" + langCode;
                        var result = await ExtApiRequestor.hitExtApi(Ip, port, url, postData, this);
                        // Busy state and the label are restored before the result is checked, so
                        // they reset for null and non-null replies alike.
                        IsBusy = false;
                        emptyLabel.IsVisible = true;

                        // A null result only re-enables the button; no alert is raised here.
                        if (result != null)
                        {
                            try
                            {
                                sender.IsEnabled = true;
                                // The reply is read by position, not by key: field 1 is the
                                // status, field 3 the category code and field 4 the message, each
                                // taking the text after its first '='. For
                                // "A=x&S=200&B=y&C=5&M=ok" this gives status "200", code "5",
                                // message "ok". A value holding another '=' is cut at it.
                                var text = result.Split('&');
                                string status = text[1];
                                // A reply with fewer than five fields, or a field without '=',
                                // throws here and lands in the inner catch, which shows
                                // popupErrorResponse.
                                string message = text[4];
                                var statusText = status.Split('=');
                                var msgText = message.Split('=');
                                status = statusText[1];
                                message = msgText[1];
                                if (status.Equals("200"))
                                {
                                    string catCode = text[3];
                                    var catCodeText = catCode.Split('=');
                                    catCode = catCodeText[1];
                                    storeService.SaveCredentials(msisdnNumber, pinNumber);

                                    // Only iOS pops the stack to the root first; every platform
                                    // then replaces MainPage.
                                    if (Device.OS == TargetPlatform.iOS)
                                    {
                                        await Navigation.PopToRootAsync();
                                    }

                                    String locale = AppResources.Culture.Name;

                                    // Only a culture name exactly "ar" takes the DashBoardPage
                                    // path; a name such as "ar-SA" goes to HamburgerMenu.
                                    if (locale.Equals("ar"))
                                    {
                                        Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new DashBoardPage(msisdnNumber, catCode)); //DashBoardPage Arabic rtl support
                                    }
                                    else
                                    {
                                        Xamarin.Forms.Application.Current.MainPage = new HamburgerMenu(msisdnNumber, catCode, false); //HamburgerMenu other languages
                                    }

                                }
                                else
                                {
                                    sender.IsEnabled = true;
                                    await DisplayAlert(propertyConfig.popupError, message, propertyConfig.popupOk);
                                }

                            }
                            catch (Exception)
                            {
                                sender.IsEnabled = true;
                                await DisplayAlert(propertyConfig.popupError, propertyConfig.popupErrorResponse, propertyConfig.popupOk);
                            }
                        }
                        else
                        {
                            sender.IsEnabled = true;
                        }
                    }
                    else
                    {
                        sender.IsEnabled = true;
                        await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupNoInterntMsg, propertyConfig.popupOk);
                    }
                }

            }
            catch (Exception)
            {
                // IsBusy is cleared here as well, because an exception thrown after it was set
                // would skip the reset that follows the request.
                sender.IsEnabled = true;
                IsBusy = false;
                await DisplayAlert(propertyConfig.popupError, propertyConfig.popupGeneralError, propertyConfig.popupOk);
            }
        }


    }
}
