/*
 * Lets the user choose a service type and a product, enter an amount, and request a commission
 * calculation from an external API. The constructor fills both pickers from dictionaries, and
 * their selection handlers store the matching dictionary values in fields. The button handler
 * checks those fields, optionally asks for confirmation, checks connectivity and posts a
 * form-encoded request. The reply is read as ampersand-separated key=value pairs: its message is
 * shown, and a status found in the configured error list clears the stored credentials and token
 * and returns to MainPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using SlideOverKit;


namespace dorsario._1.View.Hamburger
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class BaseCommisionPage : ContentPage, IMenuContainerPage
    {
        /// <summary>
        /// Set from the constructor argument, then replaced by the stored user name on each click
        /// before the request is built.
        /// </summary>
        private String userMsisdn;
        /// <summary>
        /// Keys are shown in pickerS and values are sent as MODULE; a Dictionary's Keys and Values
        /// enumerate in matching order, so a picker index maps to its value through ElementAt.
        /// </summary>
        Dictionary<String, String> serviceDict = new Dictionary<string, string>();
        private String serviceType;
        /// <summary>
        /// Stays null until a product is picked; the click handler checks picker.SelectedIndex
        /// rather than this field.
        /// </summary>
        String product;
        private ViewModel.PropertyConfig propertyConfig = new ViewModel.PropertyConfig();


        public Action HideMenuAction { get; set; }
        public Action ShowMenuAction { get; set; }
        public SlideMenuView SlideMenu { get; set; }

        public BaseCommisionPage(String userMsisdn, Dictionary<String, String> productSelector)
        {
            InitializeComponent();
            this.userMsisdn = userMsisdn;
            // XAML bindings on the page read text and settings from propertyConfig, while the
            // indicator below is bound to the page itself so it can follow IsBusy.
            this.BindingContext = propertyConfig;
            string currentCulture = LocaleFiles.AppResources.Culture.Name;
            if (currentCulture.Equals("ar"))
            {
            }

            serviceDict.Add("o2c", "O2C");
            serviceDict.Add("c2c", "C2C");
            foreach (String serviceColl in serviceDict.Keys)
            {
                pickerS.Items.Add(serviceColl);
            };

            pickerS.SelectedIndexChanged += (sender, args) =>
            {
                // For example, picking index 1 ("c2c") stores "C2C".
                serviceType = serviceDict.Values.ElementAt(pickerS.SelectedIndex);
            };

            foreach (String productColl in productSelector.Keys)
            {
                picker.Items.Add(productColl);
            }

            picker.SelectedIndexChanged += (sender, args) =>
            {
                // The product code sent is the dictionary value, not the displayed key.
                product = productSelector.Values.ElementAt(picker.SelectedIndex);
            };
            indicator.BindingContext = this;
        }
        async void OnButtonClicked(object sender, EventArgs args)
        {
            try
            {
                ViewModel.IDevice device = DependencyService.Get<ViewModel.IDevice>();
                ICredentialsService storeService = DependencyService.Get<ICredentialsService>();
                userMsisdn = storeService.UserName;
                string imei = device.GetIdentifier();
                string rechargeAmount = Amt.Text;
                string rechargePin = storeService.Password;
                string langCode = propertyConfig.langCode;

                // Checks run in order (amount, product, service), and only the first failing one
                // raises an alert.
                if (String.IsNullOrEmpty(rechargeAmount))
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupAmtMsg, propertyConfig.popupOk);
                }
                else if (picker.SelectedIndex == -1)
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupProductMsg, propertyConfig.popupOk);
                }

                else if (pickerS.SelectedIndex == -1)
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupServiceMsg, propertyConfig.popupOk);
                }
                else
                {
                    // Defaults to true so the request proceeds when no confirmation is configured.
                    bool answer = true;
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
                            string MHASH = imei;
                            string Token = storeService.Token;
                            // MHASH carries the same device identifier as IMEI, SERVICE and
                            // GATEWAY are fixed to N, and both language fields use one code.
                            string postData = "TYPE=COMMCALC&MSISDN=" + userMsisdn + "&MODULE=" + serviceType + "&AMOUNT=" + rechargeAmount + "&IMEI=" + imei + "&MHASH=" + MHASH + "&TOKEN=" + Token + "&PRODUCT=" + product + "&SERVICE=N&GATEWAY=N&LANGUAGE1=" + langCode + "&LANGUAGE2=" + langCode;

                            string result = await ViewModel.ExtApiRequestor.hitExtApi(Ip, port, url, postData, this);
                            // If hitExtApi throws, this line is skipped and the outer catch
                            // resets IsBusy.
                            IsBusy = false;

                            // A null result shows nothing; the busy flag is already cleared.
                            if (result != null)
                            {
                                try
                                {
                                    // Expects at least three fields, with the status second and
                                    // the message third; "A=1&STATUS=200&MESSAGE=Done" yields
                                    // message "Done" and status "200". A shorter reply throws, and
                                    // the inner catch shows the error popup.
                                    string[] text = result.Split('&');
                                    string message = text[2];
                                    string[] msgText = message.Split('=');
                                    message = msgText[1];
                                    // The amount is cleared only once a message has been parsed,
                                    // and the message is shown before the status is checked.
                                    Amt.Text = "";
                                    await DisplayAlert(propertyConfig.popupResponse, message, propertyConfig.popupOk);
                                    string[] errors = propertyConfig.errorCodeList;
                                    string status = text[1];
                                    string[] statusText = status.Split('=');
                                    status = statusText[1];
                                    // A listed status logs the user out by clearing the stored
                                    // credentials and token and replacing the whole navigation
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
                                    await DisplayAlert(propertyConfig.popupError, propertyConfig.popupErrorResponse, propertyConfig.popupOk);
                                }
                            }
                        }
                        else
                        {
                            // Without a connection IsBusy is never set, so nothing needs
                            // resetting.
                            await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupNoInterntMsg, propertyConfig.popupOk);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Catches failures from the services, the device lookup or the request itself, so
                // the indicator is always turned off before the general error is shown.
                IsBusy = false;
                await DisplayAlert(propertyConfig.popupError, propertyConfig.popupGeneralError, propertyConfig.popupOk);
            }
        }
    }
}
