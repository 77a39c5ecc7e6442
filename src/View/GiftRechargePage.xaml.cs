/*
 * Sends a gift recharge from a form holding the recipient number, amount, gifter number and gifter
 * name. OnButtonClicked validates the input, asks for confirmation if configured, and posts a
 * form-encoded request built from stored credentials and the device identifier. It then reads the
 * server's '&'-separated key=value reply. The reply's message is shown, and a status found in the
 * configured error list clears the credentials and returns the app to MainPage. When the culture
 * is Arabic, the constructor hides the back button and adds a toolbar item instead: either a
 * hamburger that toggles a slide menu, or an arrow to the dashboard.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using dorsario._1.ViewModel;
using Plugin.Connectivity;
using dorsario._1.LocaleFiles;
using Newtonsoft.Json;
using SlideOverKit;
using dorsario._1.Slideover;

namespace dorsario._1.View
{
    public partial class GiftRechargePage : ContentPage, IMenuContainerPage
    {
        CommonUtils commonUtils = new CommonUtils();
        /// <summary>
        /// Serves as the page's binding context and supplies every alert text, the server address,
        /// the language code and the error codes used below.
        /// </summary>
        PropertyConfig propertyConfig = new PropertyConfig();
        /// <summary>
        /// Holds the constructor argument until OnButtonClicked overwrites it with the stored user
        /// name, which is the value actually sent.
        /// </summary>
        string msisdnNumber;
        
        public Action HideMenuAction { get; set; }
        public Action ShowMenuAction { get; set; }

        /// <summary>
        /// Assigned only in the Arabic side-menu branch and null otherwise.
        /// </summary>
        public SlideMenuView SlideMenu { get; set; }
       
        public GiftRechargePage(string msisdnNumber,string catcode,bool isLocatedSidemenu
            )
        {
            this.msisdnNumber = msisdnNumber;
            InitializeComponent();
           
            BindingContext = propertyConfig;

            // An exact match on "ar", so a regional name such as "ar-SA" takes neither toolbar
            // branch.
            string locale = AppResources.Culture.Name;
            if (locale.Equals("ar"))
            {
                NavigationPage.SetHasBackButton(this, false);
                if (isLocatedSidemenu)
                {
                    // The command reads SlideMenu.IsShown when tapped, so SlideMenu being assigned
                    // after the item is added does not matter.
                    ToolbarItems.Add(new ToolbarItem()
                    {
                        Text = propertyConfig.HamburgerName,
                        Icon = propertyConfig.HamburgerImage,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(() =>
                        {
                            if (SlideMenu.IsShown)
                                HideMenuAction?.Invoke();
                            else
                                ShowMenuAction?.Invoke();
                            
                        })
                    });
                    SlideMenu = new RightSideMasterPage(msisdnNumber, catcode);
                    
                   
                }
                else
                {
                    // Each tap pushes a new DashBoardPage carrying the same number and category
                    // code.
                    ToolbarItems.Add(new ToolbarItem()
                    {
                        Icon = propertyConfig.rightArrow,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(async () => await Navigation.PushAsync(new DashBoardPage(msisdnNumber, catcode)))
                    });
                }
            }
            // Only the indicator binds to the page, so it follows the page's IsBusy while the
            // other bindings use propertyConfig.
            indicator.BindingContext = this;
        }

        async void OnButtonClicked(object sender, EventArgs args)
        {
            try
            {
                IDevice device = DependencyService.Get<IDevice>();
                ICredentialsService storeService = DependencyService.Get<ICredentialsService>();
                msisdnNumber = storeService.UserName;
                string imei = device.GetIdentifier();
                string userMsisdn = msisdnNumber;
                string rechargeMsisdn = GiftTo.Text;
                string rechargeAmount = Amt.Text;
                string rechargePin = storeService.Password;
                // MHASH carries the same device identifier that is sent as IMEI.
                string MHASH = imei;
                string Token = storeService.Token;
                string gifterMsisdn = GiftFrom.Text;
                string gifterName = GiftFromText.Text;

                string langCode = propertyConfig.langCode;
                // Only the first empty field is reported. A whitespace-only value counts as
                // filled.
                if (string.IsNullOrEmpty(rechargeMsisdn))
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupMobilNumMsg, propertyConfig.popupOk);
                }
               
                else if (string.IsNullOrEmpty(rechargeAmount))
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupAmtMsg, propertyConfig.popupOk);
                }
                
                else if (string.IsNullOrEmpty(gifterMsisdn))
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupGifterMobileNumMsg, propertyConfig.popupOk);
                }
                
                else if (string.IsNullOrEmpty(gifterName))
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupGifterNameMsg, propertyConfig.popupOk);
                }
                else
                {
                    // Starts as true so the request goes ahead without a prompt when
                    // popupConfirmTxnReq is false.
                    Boolean answer = true;
                    if (propertyConfig.popupConfirmTxnReq)
                    {
                        answer = await DisplayAlert(propertyConfig.popupConfirmation, propertyConfig.popupConfirmTxnMsg, propertyConfig.popupYes, propertyConfig.popupNo);
                    }
					
                   if (answer)
                    {
                        if (CrossConnectivity.Current.IsConnected)
                        {
                            // IsBusy drives the ActivityIndicator because indicator's
                            // BindingContext is the page. If hitExtApi throws, the outer catch
                            // resets IsBusy.
                            IsBusy = true;
                            string Ip = propertyConfig.ip;
                            string port = propertyConfig.port;
                            string url = propertyConfig.url;
                            // Each value passes through FormValue, so a gifter name "A&B" is sent
                            // as "A%26B" and cannot start a new field. Both language fields get
                            // the same code.
                            string postData = "TYPE=GRC&MSISDN=" + FormValue(userMsisdn) + "&IMEI=" + FormValue(imei) + "&MHASH=" + FormValue(MHASH) + "&TOKEN=" + FormValue(Token) + "&PIN=" + FormValue(rechargePin) + "&MSISDN2=" + FormValue(rechargeMsisdn) + "&AMOUNT=" + FormValue(rechargeAmount) + "&GIFTER_NAME="+ FormValue(gifterName) +"&GIFTER_MSISDN="+ FormValue(gifterMsisdn) +"&LANGUAGE1=" + FormValue(langCode) + "&LANGUAGE2=" + FormValue(langCode);
                            string result = await ExtApiRequestor.hitExtApi(Ip, port, url, postData, this);
                            IsBusy = false;
                            // A null result ends the handler with no message.
                            if (result != null)
                            {
                                try
                                {
                                    // For a reply "A=1&STATUS=05&MSG=Done", part two gives the
                                    // message "Done" and part one gives the status "05". Only the
                                    // text between the first and second '=' is kept. A reply with
                                    // fewer than three parts throws here and falls to the inner
                                    // catch with the fields still filled.
                                    string[] responseParts = result.Split('&');
                                    string message = responseParts[2];
                                    string[] msgText = message.Split('=');
                                    message = msgText[1];
                                    // The fields are cleared before the status is read, so a later
                                    // parse failure shows the error alert after the form is
                                    // already emptied.
                                    GiftTo.Text = "";
                                    Amt.Text = "";
                                    GiftFrom.Text = "";
                                    GiftFromText.Text = "";
                                    await DisplayAlert(propertyConfig.popupResponse, message, propertyConfig.popupOk);
                                    var errors = propertyConfig.errorCodeList;
                                    string status = responseParts[1];
                                    var statusText = status.Split('=');
                                    status = statusText[1];
                                    // A listed status logs the user out by removing the stored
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
                            await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupNoInterntMsg, propertyConfig.popupOk);
                        }
                    }
                }
            }
            catch (Exception)
            {
             
                // Resets the indicator when hitExtApi or anything earlier throws.
                IsBusy = false;
                await DisplayAlert(propertyConfig.popupError, propertyConfig.popupGeneralError, propertyConfig.popupOk);
            }
        }

        private static string FormValue(string value)
        {
            // Null becomes an empty value. Otherwise reserved characters are percent-encoded, so
            // "+966 5" becomes "%2B966%205".
            return value == null ? "" : Uri.EscapeDataString(value);
        }

    }
}
