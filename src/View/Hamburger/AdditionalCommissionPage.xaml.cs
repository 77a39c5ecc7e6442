/*
 * Lets a user enter an amount, pick a service and a gateway, and ask a remote endpoint to
 * calculate commission. The constructor fills both pickers from caller-supplied dictionaries and
 * wires handlers that store the matching dictionary value in the serviceType and gateway fields,
 * which the submit handler later reads. On submit it validates input, optionally asks for
 * confirmation, checks connectivity, posts an ampersand-joined key=value string through
 * ExtApiRequestor.hitExtApi and splits the reply. The reply's third field is shown as the message,
 * and the second field is a status that can log the user out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using dorsario._1.ViewModel;
using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dorsario._1.View.Hamburger
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdditionalCommissionPage : ContentPage, IMenuContainerPage
    {
        public Action HideMenuAction { get; set; }
        public Action ShowMenuAction { get; set; }
        public SlideMenuView SlideMenu { get; set; }
        /// <summary>
        /// Serves as the binding context and supplies every popup text, the endpoint settings, the
        /// language code and the logout error codes.
        /// </summary>
        PropertyConfig propertyConfig = new PropertyConfig();                                           //Hit Property file object

        private string userMsisdn;
        private string serviceType;
        private string gateway;

        /// <summary>
        /// The userMsisdn argument is stored here, but OnButtonClicked overwrites it with the
        /// stored user name before building the request.
        /// </summary>
        public AdditionalCommissionPage(string userMsisdn, Dictionary<string, string> serviceSelector, Dictionary<string, string> gatewaySelector)
        {
            this.userMsisdn = userMsisdn;

            InitializeComponent();
            BindingContext = propertyConfig;

            string lang = LocaleFiles.AppResources.Culture.Name;
            if (lang.Equals("ar"))
            {
            }

            // Picker rows are the dictionary keys in enumeration order, and the handler maps
            // SelectedIndex back through Values.ElementAt, so this relies on Keys and Values
            // enumerating in the same order; for example, index 1 gives the second key's value.
            foreach (string item in serviceSelector.Keys)
            {
                pickerS.Items.Add(item);
            }
            pickerS.SelectedIndexChanged += (object sender, EventArgs args) => {
                serviceType = serviceSelector.Values.ElementAt(pickerS.SelectedIndex);
            };

            foreach (string item in gatewaySelector.Keys)
            {
                pickerG.Items.Add(item);
            }
            pickerG.SelectedIndexChanged += (object sender, EventArgs args) => {
                gateway = gatewaySelector.Values.ElementAt(pickerG.SelectedIndex);
            };

            // Points the indicator's bindings at the page itself, where IsBusy is set around the
            // network request.
            indicator.BindingContext = this;
        }

        private async void OnButtonClicked(object sender, EventArgs args)                                                         //Event Handler for submit button
        {
            try
            {
                IDevice device = DependencyService.Get<IDevice>();
                ICredentialsService storeService = DependencyService.Get<ICredentialsService>();
                userMsisdn = storeService.UserName;
                string imei = device.GetIdentifier();
                string rechargeAmount = Amt.Text;
                string rechargePin = storeService.Password;
                // MHASH carries the same device identifier as IMEI.
                string MHASH = imei;
                string Token = storeService.Token;
                string langCode = propertyConfig.langCode;
                // Checks run in the order amount, gateway, service, so only the first missing
                // input is reported.
                if (String.IsNullOrEmpty(rechargeAmount))
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupAmtMsg, propertyConfig.popupOk);      //Popping up "Please select an amount to proceed" message
                }
                else if (pickerG.SelectedIndex == -1)
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupProductMsg, propertyConfig.popupOk);      //Popping up gateway selection message
                }
                else if (pickerS.SelectedIndex == -1)
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupServiceMsg, propertyConfig.popupOk);      //Popping up service selection message
                }
                else
                {
                    // Defaults to true so the request goes ahead when no confirmation is
                    // configured.
                    bool answer = true;

                    if (propertyConfig.popupConfirmTxnReq)
                    {
                        answer = await DisplayAlert(propertyConfig.popupConfirmation, propertyConfig.popupConfirmTxnMsg, propertyConfig.popupYes, propertyConfig.popupNo);   //Confirming transfer before proceeding
                    }
                    if (answer == true)
                    {
                        if (CrossConnectivity.Current.IsConnected)
                        {

                            // IsBusy is cleared after the await here, and also in the outer catch
                            // in case the request throws.
                            IsBusy = true;
                            string Ip = propertyConfig.ip;                                              //Access ip address from property file
                            string port = propertyConfig.port;                                          //Access port from property file
                            string url = propertyConfig.url;                                            //Access url from property file
                            // For an amount of 50, the body contains "AMOUNT=50"; serviceType and
                            // gateway hold whatever the picker handlers last stored, and langCode
                            // is sent as both LANGUAGE1 and LANGUAGE2.
                            string postData = "TYPE=COMMCALC&MSISDN=" + userMsisdn + "&MODULE=C2S&AMOUNT=" + rechargeAmount + "&IMEI=" + imei + "&MHASH=" + MHASH + "&TOKEN=" + Token + "&PRODUCT=N&SERVICE=" + serviceType + "&GATEWAY=" + gateway + "&LANGUAGE1=" + langCode + "&LANGUAGE2=" + langCode;

                            string result = await ExtApiRequestor.hitExtApi(Ip, port, url, postData, this);

                            IsBusy = false;
                            // A null result ends the handler without any popup.
                            if (result != null)
                            {
                                try
                                {
                                    // For a reply "A=x&STATUS=200&MESSAGE=Done", field 2
                                    // "MESSAGE=Done" yields "Done" and field 1 yields "200". Only
                                    // the piece after the first '=' is kept, and a reply with too
                                    // few fields throws IndexOutOfRangeException, which the inner
                                    // catch handles.
                                    string[] messageLines = result.Split('&');
                                    string message = messageLines[2];
                                    string[] msgText = message.Split('=');
                                    message = msgText[1];
                                    // The amount is cleared only after the message has parsed,
                                    // just before the popup is shown.
                                    Amt.Text = "";

                                    await DisplayAlert(propertyConfig.popupResponse, message, propertyConfig.popupOk);
                                    string[] errors = propertyConfig.errorCodeList;

                                    string status = messageLines[1];
                                    string[] statusText = status.Split('=');
                                    status = statusText[1];

                                    // A status listed in errorCodeList removes the stored
                                    // credentials and token, then replaces the app root with a
                                    // fresh navigation stack on MainPage.
                                    if (errors.Contains(status))
                                    {
                                        storeService.DeleteCredentials();
                                        storeService.DeleteToken();
                                        Application.Current.MainPage = new NavigationPage(new MainPage()); //To redirect to login screen if loggedout
                                    }



                                }


                                catch (Exception)
                                {
                                    // Reached when the reply does not have the expected field and
                                    // '=' layout.
                                    await DisplayAlert(propertyConfig.popupError, propertyConfig.popupErrorResponse, propertyConfig.popupOk);

                                }
                            }
                        }
                        else
                        {
                            await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupNoInterntMsg, propertyConfig.popupOk);  //Poop up internet connectivity message
                        }
                    }

                }
            }
            catch (Exception)
            {
                // Catches failures anywhere in the handler, including the request itself, and
                // resets the busy state before reporting a general error.
                IsBusy = false;
                await DisplayAlert(propertyConfig.popupError, propertyConfig.popupGeneralError, propertyConfig.popupOk);

            }
        }


    }
}
