/*
 * Lets the user pick an offer from a picker and submit it as a transaction to an external API for
 * a subscriber number. The constructor stores the caller's numbers, fills the picker from the
 * offer dictionary and, for Arabic only, adds a menu or dashboard toolbar button. Each picker
 * change updates selectedOffer, which the button handler reads to build the request URL and body.
 * The handler then shows the parsed reply and pops the page. If the reply's error code is in the
 * configured list, it clears the stored login and returns to MainPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using dorsario._1.LocaleFiles;
using dorsario._1.ViewModel;
using SlideOverKit;

namespace dorsario._1.View
{
    public partial class IRISOffersPage : ContentPage, IMenuContainerPage
    {
        
        /// <summary>
        /// Both actions are invoked with null checks from the hamburger command, so the page still
        /// works if they are never assigned.
        /// </summary>
        public Action HideMenuAction { get; set; }
        public Action ShowMenuAction { get; set; }
        public SlideMenuView SlideMenu { get; set; }
        CommonUtils commonUtils = new CommonUtils();
        PropertyConfig propertyConfig = new PropertyConfig();
        string userMsisdn;
        string subsMsisdn;
        string amount;
        string catCode;
        /// <summary>
        /// Set only by the picker handler; the button handler reads it only after checking that the
        /// picker has a selection.
        /// </summary>
        Offer selectedOffer;
        public string Commision { get; set; }
        public IRISOffersPage()
        {

        }

        /// <summary>
        /// The offerSelector keys become the picker's entries, and its values supply the offer
        /// chosen by index. isLocatedSidemenu chooses between the slide menu and a dashboard
        /// button, but only under the Arabic culture.
        /// </summary>
        public IRISOffersPage(string userMsisdn, string subsMsisdn, string amount, Dictionary<string, Offer> offerSelector, string catcode, bool isLocatedSidemenu)
        {
            this.userMsisdn = userMsisdn;
            catCode = catcode;
            this.subsMsisdn = subsMsisdn;
            this.amount = amount;
            InitializeComponent();
            BindingContext = propertyConfig;

            string language = AppResources.Culture.Name;

            // For any culture name other than exactly "ar", the back button stays and no toolbar
            // item is added.
            if (language.Equals("ar"))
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
                            // SlideMenu is assigned below, after this command is built. The
                            // command runs only when tapped, so SlideMenu is set by then.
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

                    SlideMenu = new Slideover.RightSideMasterPage(userMsisdn, catcode);
                }
                else
                {
                    // Without the side menu, this button pushes a new dashboard for the same user
                    // and category on top of the stack.
                    ToolbarItems.Add(new ToolbarItem
                    {
                        Icon = propertyConfig.rightArrow,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(async () => await Navigation.PushAsync(new DashBoardPage(userMsisdn, catcode))),
                    });
                }
            }

            foreach (string key in offerSelector.Keys)
            {
                picker.Items.Add(key);
            }

            // Keys and Values of a Dictionary enumerate in matching order, so picker index i maps
            // to the value of the i-th key.
            picker.SelectedIndexChanged += (sender, args) =>
            {
                // Handlers below reset SelectedIndex to -1. This guard stops that from indexing,
                // leaving the previous selectedOffer in place.
                if (picker.SelectedIndex >= 0)
                    selectedOffer = offerSelector.Values.ElementAt(picker.SelectedIndex);
            };
            //bind isBusy to indicator
            indicator.BindingContext = this;
        }

        /* 
         * Purpose: Onbutton pressed call this method to initiate txn
         */
        private async void OnButtonClicked(object button, EventArgs args)
        {
            Button sender = (Button)button;
            try
            {
                IDevice device = DependencyService.Get<IDevice>();
                ICredentialsService credentialsService = DependencyService.Get<ICredentialsService>();
                // The stored user name replaces the number passed to the constructor, so requests
                // always use the logged-in account.
                userMsisdn = credentialsService.UserName;
                string imei = device.GetIdentifier();
                string userPin = credentialsService.Password;
                // The MHASH field is given the same device identifier as IMEI.
                string mhash = imei;
                string token = credentialsService.Token;
                string langCode = propertyConfig.langCode;

                if (picker.SelectedIndex == -1)
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupIRISOffersMsg, propertyConfig.popupOk);
                }
                else
                {
                    // The button is disabled before the confirmation prompt so a second tap cannot
                    // start another request. Each branch below enables it again.
                    sender.IsEnabled = false;
                    bool answer = true;
                    // When confirmation is turned off in config, answer stays true and the request
                    // goes ahead directly.
                    if (propertyConfig.popupConfirmTxnReq)
                    {
                        answer = await DisplayAlert(propertyConfig.popupConfirmation, propertyConfig.popupConfirmTxnMsg, propertyConfig.popupYes, propertyConfig.popupNo);
                    }
                    if (answer)
                    {
                        if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                        {
                            // The indicator is bound to this page, so setting IsBusy shows it
                            // while the request runs.
                            IsBusy = true;
                            String ip = propertyConfig.ip;
                            String port = propertyConfig.port;
                            // For example, with Commission 5 and OfferID 12, the URL gets
                            // "&BONUS=5&OFFERID=12&REFNUM=1" appended.
                            String url = propertyConfig.url + "&BONUS=" + selectedOffer.Commission + "&OFFERID=" + selectedOffer.OfferID + "&REFNUM=1";

                            String postData = "";
                            // Only "RC" and "VAS" build a body; any other service leaves postData
                            // empty and sends it as is.
                            if ("RC".Equals(selectedOffer.Service))
                                postData = "TYPE=RC&MSISDN=" + userMsisdn + "&IMEI=" + imei + "&MHASH=" + mhash + "&TOKEN=" + token + "&PIN=" + userPin + "&MSISDN2=" + subsMsisdn + "&AMOUNT=" + selectedOffer.Amount + "&SELECTOR=1&LANGUAGE1="+ langCode + "&LANGUAGE2=" + langCode;
                            else if ("VAS".Equals(selectedOffer.Service))
                                postData = "TYPE=VAS&MSISDN=" + userMsisdn + "&IMEI=" + imei + "&MHASH=" + mhash + "&TOKEN=" + token + "&PIN=" + userPin + "&MSISDN2=" + subsMsisdn + "&AMOUNT=VAS_BLNK_AMT" + "&SELECTOR=" + selectedOffer.SelectorID + "&LANGUAGE1=" + langCode + "&LANGUAGE2=" + langCode;


                            // The page itself is passed along with the address parts, URL and form
                            // body.
                            var response = await ViewModel.ExtApiRequestor.hitExtApi(ip, port, url, postData, this);

                            IsBusy = false;
                            // When the response is null, the button is enabled again and the
                            // picker keeps its selection.
                            sender.IsEnabled = true;
                            if (response != null)
                            {
                                try
                                {
                                    sender.IsEnabled = true;
                                    // On a reply, the selection is cleared so the next submission
                                    // needs a fresh choice.
                                    picker.SelectedIndex = -1;
                                    // The reply is read by position. For "k0=v0&k1=E1&k2=Done",
                                    // the message is "Done" and the error code is "E1". A reply
                                    // with fewer than three parts, or a part without "=", throws
                                    // and lands in the catch below.
                                    string[] responseArray = response.Split('&');
                                    string[] messageArray = responseArray[2].Split('=');
                                    string message = messageArray[1];
                                    string[] errCodes = propertyConfig.errorCodeList;
                                    string errorCode = responseArray[1];
                                    await DisplayAlert(propertyConfig.popupResponse, message, propertyConfig.popupOk);

                                    string[] errorCodeArray = errorCode.Split('=');
                                    errorCode = errorCodeArray[1];
                                    // The page is popped before the error code is checked, so the
                                    // user sees the pop even when a logout follows.
                                    await Navigation.PopAsync();
                                    // A listed code deletes both the saved credentials and the
                                    // token. It then replaces the whole navigation stack with a
                                    // new root on MainPage.
                                    if (errCodes.Contains(errorCode))
                                    {
                                        credentialsService.DeleteCredentials();
                                        credentialsService.DeleteToken();
                                        Application.Current.MainPage = new NavigationPage(new MainPage());
                                    }
                                }
                                catch (Exception)
                                {
                                    sender.IsEnabled = true;
                                    picker.SelectedIndex = -1;
                                    await DisplayAlert(propertyConfig.popupError, propertyConfig.popupErrorResponse, propertyConfig.popupOk);
                                }
                            }

                        }
                        else
                        {
                            // With no connection, the request is not sent and the selection is
                            // cleared.
                            sender.IsEnabled = true;
                            picker.SelectedIndex = -1;
                            await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupNoInterntMsg, propertyConfig.popupOk);
                        }
                    }
                    else
                    {
                        // Declining the confirmation only resets the button and picker; no alert
                        // is shown.
                        sender.IsEnabled = true;
                        picker.SelectedIndex = -1;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including a missing credentials or device service, re-enables the
                // button, stops the indicator and clears the selection so the user can retry.
                sender.IsEnabled = true;
                // IsBusy must be cleared here too, because the failure may occur while the request
                // is in flight.
                IsBusy = false;
                picker.SelectedIndex = -1;
                await DisplayAlert(propertyConfig.popupError, propertyConfig.popupGeneralError, propertyConfig.popupOk);
            }

        }

    }

}
