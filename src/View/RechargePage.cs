using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using dorsario._1.Behaviors;
using dorsario._1.Slideover;
using dorsario._1.ViewModel;
using Plugin.Connectivity;
using Xamarin.Forms;


using dorsario._1.LocaleFiles;

namespace dorsario._1.View
{
    public partial class RechargePage : ContentPage, SlideOverKit.IMenuContainerPage
    {
        /// <summary>
        /// Set from the stored credentials on every tap rather than from the constructor argument,
        /// so the sender number is always the currently logged-in user.
        /// </summary>
        string msisdnNumber;
        string catCode;

        public Action HideMenuAction { get; set; }

        public Action ShowMenuAction { get; set; }

        public SlideOverKit.SlideMenuView SlideMenu { get; set; }
     
        PropertyConfig propertyConfig = new PropertyConfig();
        CommonUtils commonUtils = new CommonUtils();
        /// <summary>
        /// Captured once when the page is built. Both the toolbar setup and the decoding of the
        /// reply message branch on it, so a culture change after construction has no effect on this
        /// page.
        /// </summary>
        string locale = AppResources.Culture.Name;

        /***
        * Create instance of RechargePage and assign catcode value.
        * and initialize components.
        * */
        public RechargePage(String msisdnNumber,String catcode, Boolean isLocatedSidemenu)
        {
            InitializeComponent();
            // Page-level bindings resolve against the configuration object, not the page. The
            // activity indicator is rebound to the page further down so that its IsBusy binding
            // follows the page's own IsBusy.
            this.BindingContext = propertyConfig;
            catCode = catcode;
            // Custom toolbar items are added only for the "ar" locale. For any other locale the
            // page keeps the default back button and gets no menu or dashboard toolbar item.
            if (locale.Equals("ar"))
            {
                NavigationPage.SetHasBackButton(this, false);

                //It is for Dashboard page
                if (isLocatedSidemenu)
                {
                    this.ToolbarItems.Add(new ToolbarItem
                    {
                        Icon = propertyConfig.HamburgerImage,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(() => {
                            // SlideMenu is assigned only in this side-menu branch, after the
                            // toolbar item is created. The command runs only once the item is
                            // tapped, by which time the menu exists.
                            if (this.SlideMenu.IsShown)
                            {
                                // The show and hide actions are supplied by the slide-over host.
                                // The null-conditional calls make a tap do nothing until they are
                                // set.
                                HideMenuAction?.Invoke();
                            }
                            else
                            {
                                ShowMenuAction?.Invoke();
                            }
                        }),
                    });
                    //instance of menu for the page.
                    this.SlideMenu = new RightSideMasterPage(msisdnNumber, catcode);
                }
                else /// This is for all the other sigle pages like recharge, pull and payment
                {
                    //For tool bar item.
                    this.ToolbarItems.Add(new ToolbarItem
                    {
                        Icon = propertyConfig.rightArrow,
                        Order = ToolbarItemOrder.Primary,
                        // to redirect DashBoardPage using this event.
                        Command = new Command(async () => await Navigation.PushAsync(new DashBoardPage(msisdnNumber, catcode))),
                    });
                }
            }

            //this is setting for the activity indicator
            //It will be used this page to show the loading symbol
            indicator.BindingContext = this;

            
        }
        /// <summary>
        /// Action to complete the Recharge request by pressing Recharge button
        /// This will send recharge request to TorveTix server
        /// and also will send iRIS offer loading request based on configuration property.
        /// </summary>
        /// <param name="sender"></param> This is the button component.
        /// <param name="args"></param>
        private async void OnButtonClicked(object button, EventArgs args)
        {
            Button sender = (Button)button;
            try
            {
                // Getting the IMEI for this application.
                // It will be unique number for application.

                var device = DependencyService.Get<IDevice>();
                ICredentialsService storeService = DependencyService.Get<ICredentialsService>();
                // The credentials store is read on each tap, so a logout or login between taps is
                // picked up without rebuilding the page.
                msisdnNumber = storeService.UserName;
                string imei = device.GetIdentifier();
                
                
                // MSISDN for logged in user
                string userMsisdn = this.msisdnNumber;
                // MSISDN for recipient
                String rechargeMsisdn = MobileNum.Text;
                // Amount for Recharge
                String rechargeAmount = Amt.Text;
                // Pin from credential 
                String rechargePin = storeService.Password;

                // The hash field sent to the top-up server carries the same device identifier as
                // IMEI.
                string MHASH = imei;
                // Token value
                string Token = storeService.Token;

                // This is for current Locale of appplication
                string langCode = this.propertyConfig.langCode;

                // This is to check the entry by the user.
                if (string.IsNullOrEmpty(rechargeMsisdn))
                {
                    // Only emptiness is checked here. Digit-only input and length limits come from
                    // the entry behaviors declared in the XAML.
                    await DisplayAlert(this.propertyConfig.popupAlert, this.propertyConfig.popupMobilNumMsg, this.propertyConfig.popupOk);
                    return;
                }

                // This is to check the entry by the user.
                if (string.IsNullOrEmpty(rechargeAmount))
                {
                    await DisplayAlert(this.propertyConfig.popupAlert, this.propertyConfig.popupAmtMsg, this.propertyConfig.popupOk);
                    return;

                }
                // Defaults to true so that, when no confirmation popup is configured, the recharge
                // goes ahead without asking.
                bool answer = true;

                //This flat will be using to check whether to load the offers.
                bool irisOffersLoad = true;
                // Decides the path. When offers are disabled, irisOffersLoad stays true and the
                // final "else if" branch performs the recharge. When offers are enabled,
                // irisOffersLoad ends up true only if the offers page was pushed, and that path
                // returns early.
                Boolean irisOffersFlag = propertyConfig.IrisOffersAllowed;

                // This is to change the button state and loading.
                sender.IsEnabled = false;
                // The button stays disabled until a path below re-enables it. Every exit that
                // shows a result, an error or a declined confirmation sets it back to enabled.
                this.IsBusy = true;

                if (irisOffersFlag)
                {
                    //This is to create the dictionary for object offer.
                    Dictionary<Offer, Offer> irisOffersSelector = new Dictionary<Offer, Offer>();

                    //This is to get the result value for iRIS request.
                    string dataResult = "";

                    //This a JSON object. It will be assigned values for iRIS request.
                    var jsonObj = new JObject();
                    // The network prefix is joined to the raw numbers without a separator. For
                    // example, prefix "91" and user number "9876543210" give "919876543210".
                    jsonObj.Add("RetailerNumber", propertyConfig.IrisNetworkPrefix + userMsisdn);
                    jsonObj.Add("Channel", propertyConfig.IrisChannelName);
                    jsonObj.Add("Amount", rechargeAmount);
                    jsonObj.Add("RetailerLang", "es");
                    jsonObj.Add("Service", "RC");
                    jsonObj.Add("SelectorID", "NULL");
                    jsonObj.Add("password", propertyConfig.IrisPassword);
                    jsonObj.Add("pin", rechargePin);
                    jsonObj.Add("DisplayMessage", "NULL");
                    jsonObj.Add("SubscriberLang", "es");
                    jsonObj.Add("SubscriberNumber", propertyConfig.IrisNetworkPrefix + rechargeMsisdn);
                    jsonObj.Add("username", propertyConfig.IrisUsername);

                    // Instance of httpClient.
                    var client = new HttpClient();

                    // Setting the TimeOut value.
                    client.Timeout = TimeSpan.FromMilliseconds(double.Parse(propertyConfig.IrisTimeout));

                    //  To close the client
                    using (client)
                    {
                        // Any failure while fetching offers falls back to the direct recharge
                        // below rather than stopping the flow. This includes a non-numeric timeout
                        // setting, network errors, a timeout and bad JSON.
                        try
                        {
                           
                            // Converting JSON object into string and encoding it.
                            StringContent content = new StringContent(
                                    jsonObj.ToString(), 
                                   Encoding.UTF8, 
                                   "application/json"
                                 );

                            // URI for iRIS server and the request.
                            var response = await client.PostAsync(
                               propertyConfig.IrisURL,
                                    content
                                );

                            //  To close the client
                            using (response)
                            {
                                    // The body is read inside the using block, before the response
                                    // is disposed.
                                    dataResult = await response
                                       .Content
                                       .ReadAsStringAsync();           
                            }
                           


                            // convert JSON object into C# object using JSON libraray.
                            IRISItems iRISResult = JsonConvert.DeserializeObject<IRISItems>(dataResult);

                            // checking the result based on log documentation for the service parameter iRIS team
                            //For success result.
                            if (iRISResult.StatusCode == 0)
                            {
                                // Its is for alternative recharge for same amount.
                                // But we need offers as well for same amount. i.e minimum 2 options.
                                if ( iRISResult.Offers.Count > 1)
                                {
                                    //For copying values from JSON object to Dictionary object.
                                    foreach (Offer offer in iRISResult.Offers)
                                    {
                                        // Each offer is used as both key and value. Two offers
                                        // that compare equal make Add throw, and the generic catch
                                        // below then sends the recharge directly instead of
                                        // showing offers.
                                        irisOffersSelector.Add(offer, offer); 
                                    }

                                    // To clear fields on this page.
                                    sender.IsEnabled= true;
                                    // The fields and busy state are reset here because the return
                                    // below skips the resets further down. Coming back from the
                                    // offers page then shows an empty, enabled form.
                                    this.IsBusy = false;
                                    this.Amt.Text = "";
                                    this.MobileNum.Text ="";
                                    //This is to load the offers page after successful on this page.
                                    await Navigation.PushAsync(new ListNames(
                                                userMsisdn,
                                                rechargeMsisdn,
                                                null,
                                                rechargeAmount,
                                                irisOffersSelector,
                                                catCode,
                                                false
                                            ) { BackgroundColor = Color.White });
                                    // Choosing among the offers happens on the next page, so no
                                    // direct recharge is sent from here.
                                    return;
                                }
                                else // For getting offers to be loaded.
                                {
                                    // A single offer, or none, is not worth a selection screen, so
                                    // the plain recharge for the entered amount is sent instead.
                                    irisOffersLoad = false;
                                }
                            }
                            else // For getting offers to be loaded.
                            {
                                // A non-zero status code from the offer engine also falls back to
                                // the plain recharge.
                                irisOffersLoad = false;
                            }

                        }
                        // For handling error conditions during hitting iRIS API.
                        catch (AggregateException e)
                        {
                            // Only null-reference inner exceptions are shown to the user. Every
                            // other inner failure falls through silently to the direct recharge.
                            irisOffersLoad = false;
                            foreach (Exception exc in e.InnerExceptions)
                            {
                                if (exc is NullReferenceException)
                                {
                                    await DisplayAlert(this.propertyConfig.popupResponse, e.ToString(), this.propertyConfig.popupOk);
                                }
                            }
                           
                        }
                        catch (Exception e) // For Others generic exceptions
                        {
                            // Every other failure, a timeout included, only switches to the direct
                            // recharge.
                            irisOffersLoad = false;

                            // For handling the timeout exception.
                            if (e is TimeoutException)
                            {
                                irisOffersLoad = false;
                            }
                           

                        }

                    }


                }

                /// If iRIS offers is not loaded then send the recharge request to TorveTix

                if (irisOffersLoad == false)
                {
                   

                    // for the flag value whether to enable confirmation 
                    if (propertyConfig.popupConfirmTxnReq == true)
                    {

                        // For confirmation message content.
                        String confirmMessage = this.propertyConfig.popupConfirmTxnMsgRecharge;

                        // replace the content varibale # with actual value in the message.
                        // to get the proper meesage to display.
                        confirmMessage = confirmMessage.Replace("#", rechargeMsisdn);

                        // replace the content varibale & with actual value in the message.
                        // to get the proper meesage to display.
                        confirmMessage = confirmMessage.Replace("&", rechargeAmount);
                        // Confirmation dialog.
                        answer = await DisplayAlert(this.propertyConfig.popupConfirmation, confirmMessage, this.propertyConfig.popupYes, this.propertyConfig.popupNo);
                    }

                    // if user click on Yes for recharge confirmation.
                    if (answer == true)
                    {
                        // It is a coss platform check whether network is connected
                        if (CrossConnectivity.Current.IsConnected)
                        {
                            // The confirmation dialog may have been shown in between, so the busy
                            // flag is set again before the request is sent.
                            this.IsBusy = true;
                            // setting the IP address and port value for requet.
                            string Ip = propertyConfig.ip;
                            string port = propertyConfig.port;
                            // The body is form-style text with values concatenated as entered and
                            // not URL-encoded. For example,
                            // "TYPE=RC&MSISDN=111&IMEI=abc&MHASH=abc&TOKEN=t&PIN=p&MSISDN2=222&AMOUNT=50&SELECTOR=1&LANGUAGE1=en&LANGUAGE2=en".
                            // The same langCode fills both language fields.
                            string url = propertyConfig.url;

                            // It creates request body. using & and = sysmbol separator.
                            string postData = "TYPE=RC&MSISDN=" + userMsisdn +
                                "&IMEI=" + imei + "&MHASH=" + MHASH +
                                "&TOKEN=" + Token +
                                "&PIN=" + rechargePin +
                                "&MSISDN2=" + rechargeMsisdn +
                                "&AMOUNT=" + rechargeAmount +
                                "&SELECTOR=1" +
                                "&LANGUAGE1=" + langCode +
                                "&LANGUAGE2=" + langCode;

                           
                            // This method will send the recharge request to TorveTix
                            string result = await ExtApiRequestor.hitExtApi(Ip, port, url, postData, this);
                            // Cleared as soon as the reply arrives, before parsing, so a parse
                            // failure also leaves the indicator stopped. The button is enabled
                            // again too: on a null reply hitExtApi has shown its message and the
                            // form stays filled for another try.
                            this.IsBusy = false;
                            sender.IsEnabled = true;
                            if (result!= null)
                            {
                                // This is to parase the result from  the TorveTix
                                try
                                {
                                    // Re-enabled before parsing so the form is usable even if
                                    // parsing throws.
                                    sender.IsEnabled = true;
                                    
                                    // This is result response
                                    String[] text = result.Split('&');
                                    
                                    // Geeting the message value
                                    String message = text[2];
                                    
                                    // TO get the message from key value pair.
                                    String[] msgText = message.Split('=');
                                    // The reply is read positionally: the second '&' pair is the
                                    // status and the third is the message, each taking the text
                                    // after the first '='. Only the part up to the next '&' or '='
                                    // survives, and a reply with fewer pairs throws into the catch
                                    // below.
                                    message = msgText[1];

                                    // To clear fields on this page.
                                    MobileNum.Text = "";
                                    Amt.Text = "";

                                    // Only Arabic replies are URL-decoded before display. Other
                                    // locales show the message text exactly as received.
                                    if(locale.Equals("ar"))
                                    {
                                        // This is for Decoding arabic text.
                                        // TorveTix server sending response message in UTF-8 encoding
                                        message = System.Net.WebUtility.UrlDecode(message);
                                    }
                                    // Dispalying the message on pop up
                                    await DisplayAlert(this.propertyConfig.popupResponse, message, this.propertyConfig.popupOk);
                                     
                                    // To check the result with array values where auth errors present.
                                    String[] errors = this.propertyConfig.errorCodeList;

                                    // Geeting the Status value
                                    String status = text[1];
                                    String[] statusText = status.Split('=');
                                    // The status is compared as text against the configured list,
                                    // so "0100" and "100" count as different codes.
                                    status = statusText[1];

                                    // Compare the result with stored auth errors 
                                    if (errors.Contains(status))
                                    {
                                        //If auth errors are present redirect main app to login page.
                                        storeService.DeleteCredentials();
                                        // Both the credentials and the token are removed before
                                        // the root page is replaced. The login page therefore
                                        // starts with no stored session.
                                        storeService.DeleteToken();
                                        // Replacing MainPage discards this whole navigation stack,
                                        // including this page.
                                        Application.Current.MainPage = new NavigationPage(new MainPage());
                                    }
                                }
                                // To handle parsing error exceptions.
                                catch (Exception)
                                {
                                    // Parse failures reset the form and show a generic response
                                    // error. The recharge may already have been processed by the
                                    // server at this point.
                                    sender.IsEnabled = true;
                                    this.IsBusy = false;
                                    this.Amt.Text = "";
                                    this.MobileNum.Text = "";
                                    await DisplayAlert(this.propertyConfig.popupError, this.propertyConfig.popupErrorResponse, this.propertyConfig.popupOk);
                                }
                               
                               
                               
                            }
                        }
                        // If there is no network connection.
                        else
                        {
                            // With no connection the request is never sent. The form is cleared,
                            // so the user must re-enter both values.
                            sender.IsEnabled = true;
                            this.IsBusy = false;
                            this.Amt.Text = "";
                            this.MobileNum.Text = "";
                            await DisplayAlert(this.propertyConfig.popupAlert, this.propertyConfig.popupNoInterntMsg, this.propertyConfig.popupOk);
                        }

                    }
                    else
                    {
                        // The user declined the confirmation, so the form is reset without sending
                        // anything.
                        sender.IsEnabled = true;
                        this.IsBusy = false;
                        this.Amt.Text = "";
                        this.MobileNum.Text = "";
                    }
                }
                // This is for the recharge when iRIS offers are not allowed.
                else if (!irisOffersFlag)
                {
                    // for the flag value whether to enable confirmation 
                    if (propertyConfig.popupConfirmTxnReq == true)
                    {
                        // For confirmation message content.
                        String confirmMessage = this.propertyConfig.popupConfirmTxnMsgRecharge;
                        // replace the content varibale # with actual value in the message.
                        // to get the proper meesage to display.
                        confirmMessage = confirmMessage.Replace("#", rechargeMsisdn);
                        // replace the content varibale & with actual value in the message.
                        // to get the proper meesage to display.
                        confirmMessage = confirmMessage.Replace("&", rechargeAmount);
                        // Confirmation dialog.
                        answer = await DisplayAlert(this.propertyConfig.popupConfirmation, confirmMessage, this.propertyConfig.popupYes, this.propertyConfig.popupNo);
                    }
                    // if user click on Yes for recharge confirmation.
                    if (answer == true)
                    {
                        // It is a coss platform check whether network is connected
                        if (CrossConnectivity.Current.IsConnected)
                        {
                            // Same request and reply handling as the fallback path above, used
                            // when offers are disabled in the configuration.
                            this.IsBusy = true;
                            // setting the IP address and port value for requet.
                            string Ip = propertyConfig.ip;
                            string port = propertyConfig.port;
                            string url = propertyConfig.url;

                            // It creates request body. using & and = sysmbol separator.
                            string postData = "TYPE=RC&MSISDN=" + userMsisdn +
                                "&IMEI=" + imei + "&MHASH=" + MHASH +
                                "&TOKEN=" + Token +
                                "&PIN=" + rechargePin +
                                "&MSISDN2=" + rechargeMsisdn +
                                "&AMOUNT=" + rechargeAmount +
                                "&SELECTOR=1" +
                                "&LANGUAGE1=" + langCode +
                                "&LANGUAGE2=" + langCode;

                            // This method will send the recharge request to TorveTix
                            string result = await ExtApiRequestor.hitExtApi(Ip, port, url, postData, this);
                            // Cleared before parsing, and the button enabled, as in the fallback
                            // path.
                            this.IsBusy = false;
                            sender.IsEnabled = true;
                            if (result != null)
                            {
                                // This is to parase the result from  the TorveTix
                                try
                                {
                                    // Re-enabled before parsing so a malformed reply cannot leave
                                    // the button disabled.
                                    sender.IsEnabled = true;
                                    
                                    // This is result response, it will have multiple key-value pair.
                                    String[] text = result.Split('&');

                                    // Geeting the message value
                                    String message = text[2];

                                    // TO get the message from key value pair.
                                    String[] msgText = message.Split('=');
                                    // Same positional reading as above: the third pair is the
                                    // message and the second is the status.
                                    message = msgText[1];

                                    // To clear fields on this page.
                                    MobileNum.Text = "";
                                    Amt.Text = "";

                                    // Only Arabic replies are URL-decoded.
                                    if (locale.Equals("ar"))
                                    {
                                        // This is for Decoding arabic text.
                                        // TorveTix server sending response message in UTF-8 encoding
                                        message = System.Net.WebUtility.UrlDecode(message);
                                    }


                                    // Dispalying the message on pop up
                                    await DisplayAlert(this.propertyConfig.popupResponse, message, this.propertyConfig.popupOk);

                                    // To check the result with array values where auth errors present.
                                    String[] errors = this.propertyConfig.errorCodeList;

                                    // Geeting the Status value
                                    String status = text[1];
                                    String[] statusText = status.Split('=');
                                    status = statusText[1];

                                    // Compare the result with stored auth errors 
                                    if (errors.Contains(status))
                                    {
                                        //If auth errors are present redirect main app to login page.
                                        storeService.DeleteCredentials();
                                        storeService.DeleteToken();
                                        // An authorization status logs the user out and returns to
                                        // the login page, as in the fallback path.
                                        Application.Current.MainPage = new NavigationPage(new MainPage());
                                    }

                                }
                                // To handle parsing error exceptions.
                                catch (Exception)
                                {
                                    // A malformed reply resets the form and shows a generic
                                    // response error.
                                    sender.IsEnabled = true;
                                    this.IsBusy = false;
                                    this.Amt.Text = "";
                                    this.MobileNum.Text = "";
                                    await DisplayAlert(this.propertyConfig.popupError, this.propertyConfig.popupErrorResponse, this.propertyConfig.popupOk);
                                }

                            }

                        }
                        else
                        {
                            // No network, so the request is not sent and the form is cleared.
                            sender.IsEnabled = true;
                            this.IsBusy = false;
                            this.Amt.Text = "";
                            this.MobileNum.Text = "";
                            await DisplayAlert(this.propertyConfig.popupAlert, this.propertyConfig.popupNoInterntMsg, this.propertyConfig.popupOk);
                        }

                    }
                    else
                    {
                        // Confirmation declined, so the form is reset without sending a request.
                        sender.IsEnabled = true;
                        this.IsBusy = false;
                        this.Amt.Text = "";
                        this.MobileNum.Text = "";
                    }
                }
            }
            catch (Exception)
            {
                // Last-resort handler for anything not caught above, for example a missing
                // credentials service or a failure in a dialog. The form is reset so the button is
                // never left disabled.
                sender.IsEnabled = true;
                this.IsBusy = false;
                this.Amt.Text = "";
                this.MobileNum.Text = "";
                await DisplayAlert(this.propertyConfig.popupError, this.propertyConfig.popupGeneralError, this.propertyConfig.popupOk);
             
               
            }
        }
    }

}
