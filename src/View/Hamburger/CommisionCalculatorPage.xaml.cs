/*
 * Offers two commission lookups over the same remote request. Each click handler reads the device
 * identifier and stored token, checks connectivity, posts a request through
 * ExtApiRequestor.hitExtApi and parses the reply. The base handler opens BaseCommisionPage with
 * products, and the additional handler opens AdditionalCommissionPage with services and gateways.
 * The constructor adds a toolbar item only when the culture name is "ar": either a menu toggle
 * backed by RightSideMasterPage or an arrow that pushes DashBoardPage.
 */
using dorsario._1.LocaleFiles;
using dorsario._1.Slideover;
using dorsario._1.ViewModel;
using Plugin.Connectivity;
using SlideOverKit;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace dorsario._1.View.Hamburger
{
    public partial class CommisionCalculatorPage : ContentPage, IMenuContainerPage
    {
        /// <summary>
        /// Set once in the constructor and reused in every request and in every page pushed from
        /// here.
        /// </summary>
        string userMsisdn;

        /// <summary>
        /// Invoked through a null-conditional call, so if the page's host never assigns these
        /// actions, tapping the menu item does nothing.
        /// </summary>
        public Action HideMenuAction { get; set; }
        public Action ShowMenuAction { get; set; }
        /// <summary>
        /// Assigned only in the Arabic side-menu branch and otherwise left null; only that branch's
        /// toolbar command reads it.
        /// </summary>
        public SlideMenuView SlideMenu
        {
            get;
            set;
        }
        CommonUtils commonUtils = new CommonUtils();
        /// <summary>
        /// Supplies the binding context, toolbar text and icons, endpoint settings and every alert
        /// string used below.
        /// </summary>
        PropertyConfig propertyConfig = new PropertyConfig();


        public CommisionCalculatorPage(string msisdn, string catcode, bool isLocatedSidemenu)
        {

            userMsisdn = msisdn;
            InitializeComponent();
            BindingContext = propertyConfig;

            // Exact comparison with "ar", so a culture whose Name carries a region suffix such as
            // "ar-EG" skips this whole block.
            string locale = LocaleFiles.AppResources.Culture.Name;
            if (locale.Equals("ar"))
            {

                // In this branch the back button is hidden and the toolbar item below is the way
                // out of the page.
                NavigationPage.SetHasBackButton(this, false);

                if (isLocatedSidemenu)
                {
                    this.ToolbarItems.Add(new ToolbarItem
                    {
                        Text = propertyConfig.HamburgerName,
                        Icon = propertyConfig.HamburgerImage,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(() =>
                        {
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

                    // Assigned after the toolbar item is built, which works because the command
                    // reads SlideMenu only when tapped.
                    SlideMenu = new RightSideMasterPage(userMsisdn, catcode);
                }
                else
                {
                    this.ToolbarItems.Add(new ToolbarItem
                    {
                        Icon = propertyConfig.rightArrow,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(async () => await Navigation.PushAsync(new DashBoardPage(userMsisdn, catcode)))
                    });
                }
            }

            // The indicator binds to the page rather than propertyConfig, so it follows the page's
            // own IsBusy.
            indicator.BindingContext = this;
        }

        async void OnBaseCommisionClicked(object sender, EventArgs args)
        {
            try { 
            Dictionary<string, string> productDict = new Dictionary<string, string>();
            IDevice device = DependencyService.Get<IDevice>();
            string imei = device.GetIdentifier();
            ICredentialsService storeService = DependencyService.Get<ICredentialsService>();
            // MHASH carries the same value as the device identifier.
            string MHASH = imei;
            string Token = storeService.Token;

                if (CrossConnectivity.Current.IsConnected)
                {
            string Ip= propertyConfig.ip;
            string port = propertyConfig.port;
            string url = propertyConfig.url;

            IsBusy = true;

            // Asks for products, services and gateways at once, and both handlers send this same
            // string.
            string postData = "TYPE=PRGWC2S2&IMEI=" + imei + "&MSISDN=" + userMsisdn+ "&MHASH=" + MHASH + "&TOKEN=" + Token + "&EXTNW=NG&PRODUCT=Y&SERVICE=Y&GATEWAY=Y";
            string result = await ExtApiRequestor.hitExtApi( Ip,  port,  url,  postData,this);
            // If hitExtApi throws before this line, the outer catch resets IsBusy instead.
            IsBusy = false;
            // A null result ends the handler with no alert.
            if (result != null)
            {
                try
                {
                    // Expects the third '&' field to be key=value, with value sections split by
                    // '#'; e.g. "x&y&M=P:10_A,20_B#S:...#G:..." gives section 0 "P:10_A,20_B",
                    // then "10_A,20_B", then entries 10→A and 20→B.
                    string[] responseParts = result.Split('&');
                    string message = responseParts[2];
                    string[] msgText = message.Split('=');
                    message = msgText[1];
                    string[] prodServGatewayList = message.Split('#');
                    string productList = prodServGatewayList[0];
                    string[] prodHead = productList.Split(':');
                    string products = prodHead[1];
                    string[] productArray = products.Split(',');
                    for (int i = 0; i < productArray.Length; i++)
                    {
                        string[] selectors = productArray[i].Split('_');
                        // A repeated code makes Dictionary.Add throw, and a missing '_' or section
                        // throws IndexOutOfRange; both land in the catch below.
                        productDict.Add(selectors[0], selectors[1]);
                    }

                    await Navigation.PushAsync(new BaseCommisionPage(userMsisdn, productDict)
                    {
                        BackgroundColor = Color.White
                    });
                }
                catch (Exception)
                {

                    // Malformed replies get the response-error alert, which is distinct from the
                    // general error shown by the outer catch.
                    await DisplayAlert( propertyConfig.popupError,  propertyConfig.popupErrorResponse,  propertyConfig.popupOk);
                }
                    }
                }
                else
                {
                    // When offline, no request is sent and only this alert appears.
                    await DisplayAlert( propertyConfig.popupAlert,  propertyConfig.popupNoInterntMsg,  propertyConfig.popupOk);
                }
            }
            catch (Exception)
            {

                // Clears the busy indicator in case the failure happened while the request was in
                // flight.
                IsBusy = false;
                await DisplayAlert( propertyConfig.popupError,  propertyConfig.popupGeneralError,  propertyConfig.popupOk);
            }
        }

        /// <summary>
        /// Sends the same request as the base handler but reads the second and third '#' sections
        /// instead of the first.
        /// </summary>
        async void OnAddCommisionClicked(object sender, EventArgs args)
        {
            try { 
            Dictionary<string, string> serviceDict = new Dictionary<string, string>();
            Dictionary<string, string> gatewayDict = new Dictionary<string, string>();
            IDevice device = DependencyService.Get<IDevice>();
            string imei = device.GetIdentifier();
            ICredentialsService storeService = DependencyService.Get<ICredentialsService>();
            string MHASH = imei;
            string Token = storeService.Token;

                if (CrossConnectivity.Current.IsConnected)
                {
                    string Ip = propertyConfig.ip;
                    string port = propertyConfig.port;
                    string url = propertyConfig.url;
                    IsBusy = true;

             string postData = "TYPE=PRGWC2S2&IMEI=" + imei + "&MSISDN=" + userMsisdn + "&MHASH=" + MHASH + "&TOKEN=" + Token + "&EXTNW=NG&PRODUCT=Y&SERVICE=Y&GATEWAY=Y";
            string result = await ExtApiRequestor.hitExtApi( Ip,  port,  url,  postData,this);
            IsBusy = false;
            if (result != null)
            {
                try
                {
                    string[] responseParts = result.Split('&');
                    string message = responseParts[2];
                    string[] msgText = message.Split('=');
                    message = msgText[1];
                    string[] prodServGatewayList = message.Split('#');
                    // Service and gateway sections use the same "head:code_name,code_name" shape
                    // as products, so each is parsed the same way.
                    string serviceList = prodServGatewayList[1];
                    string[] servHead = serviceList.Split(':');
                    string services = servHead[1];
                    string[] serviceArray = services.Split(',');
                    for (int i = 0; i < serviceArray.Length; i++)
                    {
                        string[] selectors = serviceArray[i].Split('_');
                        serviceDict.Add(selectors[0], selectors[1]);
                    }
                    string gatewayList = prodServGatewayList[2];
                    string[] gatewayHead = gatewayList.Split(':');
                    string gateways = gatewayHead[1];
                    string[] gatewayArray = gateways.Split(',');
                    for (int i = 0; i < gatewayArray.Length; i++)
                    {
                        string[] selectors = gatewayArray[i].Split('_');
                        gatewayDict.Add(selectors[0], selectors[1]);
                    }

                    // Both dictionaries are filled before navigation, so a failure in either
                    // section prevents the push.
                    await Navigation.PushAsync(new AdditionalCommissionPage(userMsisdn, serviceDict, gatewayDict));
                }
                catch (Exception)
                {

                    await DisplayAlert( propertyConfig.popupError,  propertyConfig.popupErrorResponse,  propertyConfig.popupOk);
                }
                    }
                }
                else
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupNoInterntMsg, propertyConfig.popupOk);
                }
            }
            catch (Exception)
            {

                IsBusy = false;
                await DisplayAlert( propertyConfig.popupError,  propertyConfig.popupGeneralError,  propertyConfig.popupOk);
            }
        }
    }
}
