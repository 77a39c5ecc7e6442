/*
 * Supplies a slide-over menu: the constructor sizes and colours the panel, fills its list from
 * CommonUtils.getSideMenuList for the given catcode and subscribes OnItemSelected. Selecting an
 * entry replaces Application.Current.MainPage with a new NavigationPage for that page, passing the
 * stored msisdn and catcode along, or hands VAS and DTH entries to CommonUtils.
 * OnVASRechargeClicked posts a VASSERVICE request, parses the product list in the reply into
 * dictionaries and pushes a DTH or VAS recharge page built from them. It shows an alert instead
 * when there is no connection or when parsing throws.
 */
using Plugin.Connectivity;
using dorsario._1.View;
using dorsario._1.View.Hamburger;
using dorsario._1.ViewModel;
using SlideOverKit;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dorsario._1.Slideover
{
    // This is the custom MENU Page implementing the SlideMenuView
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RightSideMasterPage : SlideMenuView
    {
        /// <summary>
        /// Kept from the constructor so every page opened from the menu receives the same
        /// subscriber number and category code.
        /// </summary>
        string usermsisdn,catcode;
        private CommonUtils commonUtils = new CommonUtils();
        /// <summary>
        /// Supplies the server address, port and path plus the alert texts used below, and also
        /// serves as the view's binding context.
        /// </summary>
        private PropertyConfig propertyConfig = new PropertyConfig();
        
        public RightSideMasterPage(string usermsisdn, string catcode)
        {
            // Must run before listView is used, because the XAML-generated field is assigned
            // inside InitializeComponent.
            InitializeComponent();
            this.catcode = catcode;
            this.usermsisdn = usermsisdn;
            // Set this to True and it will cover entire screen else only left 80%
            IsFullScreen = true;

            // The initial visible portion of the right side menu
            WidthRequest = 300;

            // The menu slides up from the bottom edge rather than in from a side.
            MenuOrientations = MenuOrientation.BottomToTop;

            // This the main background color of the menu stack
            BackgroundColor = Color.White;

            // This is the background color when the Right Side Menu in the background is visible i.e. when the Center one is slid
            BackgroundViewColor = Color.FromHex("#00ffffff");

            BindingContext = propertyConfig;

            // add a simple list with the menu names to the listView

            listView.ItemsSource = commonUtils.getSideMenuList(catcode);

            // Event handler that tells us what was clicked
            listView.ItemSelected += OnItemSelected;
        }

        /// <summary>
        /// Maps the selected entry's Pagename to a destination; a Pagename that matches no case
        /// leaves the current page unchanged.
        /// </summary>
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            string msisdn = usermsisdn;
            // Extract data from the SelectedItem - which is the name of the page, and set it a new content of the main page
            var item = e.SelectedItem as MasterPageItem;
            // Resolved for every selection but used only by the logout entry.
            ICredentialsService storeService = DependencyService.Get<ICredentialsService>(DependencyFetchTarget.GlobalInstance);
            // SelectedItem is null when the selection is cleared, and the as-cast also gives null
            // for an item that is not a MasterPageItem; in both cases nothing happens.
            if (item != null)
            {
                switch (item.Pagename)
                {
                    case "DashBoardPage":
                        // Each navigation case assigns a new root NavigationPage to MainPage,
                        // replacing the whole page stack rather than pushing onto it.
                        Application.Current.MainPage = new NavigationPage(new DashBoardPage(msisdn, catcode));
                        break;
                    case "RechargePage":
                        Application.Current.MainPage = new NavigationPage(new RechargePage(msisdn, catcode, true));
                        break;
                    case "BillPayPage":
                        Application.Current.MainPage = new NavigationPage(new BillPayPage(msisdn, catcode, true));
                        break;
                    case "GiftRechargePage":
                        Application.Current.MainPage = new NavigationPage(new GiftRechargePage(msisdn, catcode, true));
                        break;
                    case "ElectronicVoucherPage":
                        Application.Current.MainPage = new NavigationPage(new ElectronicVoucherPage(msisdn, catcode, true));
                        break;
                    case "RechargeReversePage":
                        Application.Current.MainPage = new NavigationPage(new RechargeReversePage(msisdn, catcode, true));
                        break;
                    case "VASRechargePage":
                        // The VAS and DTH entries call the same CommonUtils routine and differ
                        // only in the last flag passed; the current MainPage is handed over with
                        // them.
                        await commonUtils.OnVASRechargeClicked(msisdn, Application.Current.MainPage, catcode, true, false);
                        break;
                    case "DTHRechargePage":
                        await commonUtils.OnVASRechargeClicked(msisdn, Application.Current.MainPage, catcode, true, true);
                        break;
                    case "RechargeStatusPage":
                        Application.Current.MainPage = new NavigationPage(new RechargeStatusPage(msisdn, catcode, true));
                        break;
                    case "CommisionCalculatorPage":
                        Application.Current.MainPage = new NavigationPage(new CommisionCalculatorPage(msisdn, catcode, true));
                        break;
                    case "TransferPage":
                        Application.Current.MainPage = new NavigationPage(new TransferPage(msisdn, catcode, true));
                        break;
                    case "WithdrawPage":
                        Application.Current.MainPage = new NavigationPage(new WithdrawPage(msisdn, catcode, true));
                        break;
                    case "ReturnStockPage":
                        Application.Current.MainPage = new NavigationPage(new ReturnStockPage(msisdn, catcode, true));
                        break;
                    case "ReportsPage":
                        Application.Current.MainPage = new NavigationPage(new ReportsPage(msisdn, catcode, true));
                        break;
                    case "OptionsPage":
                        Application.Current.MainPage = new NavigationPage(new OptionsPage(msisdn, catcode, true));
                        break;
                    case "MainPage":
                        // Stored credentials and token are removed before MainPage is shown, so
                        // choosing this entry clears the saved session.
                        storeService.DeleteCredentials();
                        storeService.DeleteToken();
                        Application.Current.MainPage = new NavigationPage(new MainPage());
                        break;
                }
            }
        }//OnItemSelected

        /// <summary>
        /// Unlike the menu handler, this method pushes onto this view's own Navigation instead of
        /// replacing MainPage. The page argument is only passed to the request helper and used to
        /// show alerts.
        /// </summary>
        public async Task OnVASRechargeClicked(string msisdnNumber,Page page,string catcode, bool islocatedSideMenu,bool isDTH)
        {
            Dictionary<string, string> productDict = new Dictionary<string, string>();
            Dictionary<string, Dictionary<string, string>> subProductDict = new Dictionary<string, Dictionary<string, string>>();
            ICredentialsService storeService = DependencyService.Get<ICredentialsService>(DependencyFetchTarget.GlobalInstance);
            IDevice device = DependencyService.Get<IDevice>(DependencyFetchTarget.GlobalInstance);
            Dictionary<string, string> productOrigDict = new Dictionary<string, string>();

            string imei = device.GetIdentifier();
            // The device identifier is sent twice, once as IMEI and once as MHASH.
            string MHASH = imei;
            string Token = storeService.Token;

            // Without a connection no request is made, and the no-internet alert is shown instead.
            if (CrossConnectivity.Current.IsConnected)
            {
                string Ip = propertyConfig.ip;
                string port = propertyConfig.port;
                string url = propertyConfig.url;
                // The values are concatenated into a form-style body without encoding;
                // isDTH.ToString() sends "True" or "False".
                string postData = "TYPE=VASSERVICE&MSISDN=" + msisdnNumber + "&IMEI=" + imei + "&MHASH=" + MHASH + "&TOKEN=" + Token + "&ISDTH=" + isDTH.ToString();

                string result = await ExtApiRequestor.hitExtApi(Ip, port, url, postData, page);
                // A null result skips all parsing, so neither a page nor an alert appears.
                if (result != null)
                {
                    try
                    {
                        // The reply needs at least three '&'-separated fields, with the payload in
                        // the third. For "A=1&B=2&MSG=p1#10,p2#20" the message becomes
                        // "p1#10,p2#20". Only the text between the first '=' and any next '=' is
                        // kept. A missing field throws IndexOutOfRangeException, which is caught
                        // below.
                        string[] responseParts = result.Split('&');
                        string message = responseParts[2];
                        string[] msgText = message.Split('=');
                        message = msgText[1];

                        string[] products = message.Split(',');
                        ///split to selector
                        for (int i = 0; i < products.Length; i++)
                        {
                            string[] selectors = products[i].Split('#');
                            if (isDTH)
                            {
                                // For DTH, only the final entry's value is trimmed, and only when
                                // it contains a dot, by dropping its last two characters:
                                // "p2#20.0" gives "20".
                                if (i == products.Length - 1)
                                {
                                    if (selectors[1].Contains(".")) selectors[1] = selectors[1].Substring(0, selectors[1].Length - 2);
                                }

                                // Dictionary.Add throws on a repeated product name or on an entry
                                // without a '#'. Either exception lands in the catch and shows the
                                // error alert instead of navigating.
                                productDict.Add(selectors[0], selectors[1]);
                            }
                            else
                            {
                                // Non-DTH entries need exactly four '#'-separated fields; any
                                // other entry is skipped without error.
                                if (selectors.Length == 4)
                                {
                                    // For "Pack#101#Music#30", productOrigDict maps "101" to
                                    // "Pack", and the "Music" group maps "Pack" to "101-30". A
                                    // repeated "101" throws into the catch.
                                    productOrigDict.Add(selectors[1], selectors[0]);
                                    if (subProductDict.ContainsKey(selectors[2]))
                                    {
                                        Dictionary<string, string> groupDict;
                                        subProductDict.TryGetValue(selectors[2], out groupDict);
                                        groupDict.Add(selectors[0], selectors[1] + "-" + selectors[3]);
                                    }
                                    else
                                    {
                                        // productDict is reused here as the inner dictionary of a
                                        // new group: each group key seen for the first time gets a
                                        // fresh dictionary registered under it, and later entries
                                        // with that key are added through the lookup above.
                                        productDict = new Dictionary<string, string>();
                                        productDict.Add(selectors[0], selectors[1] + "-" + selectors[3]);
                                        subProductDict.Add(selectors[2], productDict);
                                    }
                                }
                            }
                        }
                        // The flag decides whether productDict or the grouped subProductDict,
                        // together with productOrigDict, goes to the new page.
                        if (isDTH)
                            await Navigation.PushAsync(new DTHRechargePage(msisdnNumber, productDict, catcode, islocatedSideMenu) { BackgroundColor = Color.White });
                        else
                            await Navigation.PushAsync(new VASRechargePage(msisdnNumber, subProductDict, catcode, productOrigDict, islocatedSideMenu) { BackgroundColor = Color.White });
                    }
                    catch (Exception)
                    {
                        // Also covers an exception from the page push itself, since the push sits
                        // inside the try.
                        await page.DisplayAlert(propertyConfig.popupError, propertyConfig.popupErrorResponse, propertyConfig.popupOk);
                    }
                }
            }
            else
            {
                await page.DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupNoInterntMsg, propertyConfig.popupOk);
            }
        }
    }
}
