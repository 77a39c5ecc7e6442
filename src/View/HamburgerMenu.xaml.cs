/*
 * Runs the app's side-menu layout: a master list of entries beside a detail area that holds one
 * page inside a navigation stack. The constructor builds the master list from the category code
 * and opens either the language page or the dashboard as the first detail. Choosing a list entry
 * swaps the detail for a fresh page named by that entry, passing on the same MSISDN and category
 * code, or runs the shared VAS or DTH recharge flow. The logout entry clears stored credentials
 * and token and replaces the whole app page. After each choice the selection is reset and the menu
 * is closed.
 */
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using dorsario._1.View.Hamburger;
using SlideOverKit;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using dorsario._1.ViewModel;
namespace dorsario._1.View
{
    public partial class HamburgerMenu : MasterDetailPage
        {
        /// <summary>
        /// Set once in the constructor and passed unchanged to every page the menu opens.
        /// </summary>
        private string UserMsisdn;
        public string catcode;
        /// <summary>
        /// Kept as a field so the selection handler can reach the list again and reset its selected
        /// item.
        /// </summary>
        private MasterPage masterPage;
     
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
        /// <summary>
        /// Only the VAS and DTH menu entries use this helper.
        /// </summary>
        CommonUtils commonUtils = new CommonUtils();
        public HamburgerMenu (string msisdn,string catcode, Boolean isLangPage)
        {
            InitializeComponent();
            UserMsisdn = msisdn;
            this.catcode = catcode;
            

            masterPage = new MasterPage(catcode);
            Master = masterPage;
            
            // Decides only the first detail page; later pages come from menu choices.
            if(isLangPage)
            {
                Detail = new NavigationPage(new ChangeLangPage(msisdn,catcode));
            }
            else
            {
                Detail = new NavigationPage(new DashBoardPage(msisdn, catcode));
            }
            
            // Subscribed last, after Master and Detail exist, because the handler reads and
            // replaces both.
            masterPage.ListView.ItemSelected += OnItemSelected;
            
        }




        /// <summary>
        /// Async void because it is an event handler; only the VAS and DTH branches await anything.
        /// </summary>
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            string msisdn = UserMsisdn;
            // Resetting the selection below raises this event again with a null item; the cast
            // then yields null and the check that follows skips all handling.
            var item = e.SelectedItem as MasterPageItem;
            ICredentialsService storeService = DependencyService.Get<ICredentialsService>();
           
             if (item != null)
            {
                // A page name with no matching case leaves the current detail in place, but the
                // selection is still reset and the menu still closed.
                switch (item.Pagename)
                {
                    case "DashBoardPage":
                        Detail = new NavigationPage(new DashBoardPage(msisdn,catcode));
                        break;
                    case "RechargePage":
                        Detail = new NavigationPage(new RechargePage(msisdn, catcode,false));
                        break;
                    case "BillPayPage":
                        Detail = new NavigationPage(new BillPayPage(msisdn, catcode,false));
                        break;
                    case "GiftRechargePage":
                        Detail = new NavigationPage(new GiftRechargePage(msisdn, catcode,false));
                        break;
                    case "ElectronicVoucherPage":
                        Detail = new NavigationPage(new ElectronicVoucherPage(msisdn, catcode,false));
                        break;
                    case "RechargeReversePage":
                        Detail = new NavigationPage(new RechargeReversePage(msisdn, catcode,false));
                        break;
                    case "VASRechargePage":
                        // The VAS and DTH entries do not set Detail here; the helper pushes onto the
                        // Detail on screen and the last flag tells the TV recharge flow apart from
                        // the value-added one.
                        await commonUtils.OnVASRechargeClicked(msisdn, Detail, catcode,false,false);
                        break;
                    case "DTHRechargePage":
                       await commonUtils.OnVASRechargeClicked(msisdn, Detail, catcode, false, true);
                        break;
                    case "RechargeStatusPage":
                        Detail = new NavigationPage(new RechargeStatusPage(msisdn, catcode, false));
                        break;
                    case "CommisionCalculatorPage":
                        Detail = new NavigationPage(new CommisionCalculatorPage(msisdn, catcode, false));
                        break;
                    case "TransferPage":
                        Detail = new NavigationPage(new TransferPage(msisdn,catcode,false));
                        break;
                    case "WithdrawPage":
                        Detail = new NavigationPage(new WithdrawPage(msisdn, catcode, false));
                        break;
                    case "ReturnStockPage":
                        Detail = new NavigationPage(new ReturnStockPage(msisdn, catcode, false));
                        break;
                    case "ReportsPage":
                        Detail = new NavigationPage(new ReportsPage(msisdn, catcode, false));
                        break;
                    case "OptionsPage":
                        Detail = new NavigationPage(new OptionsPage(msisdn, catcode, false));
                        break;
                    case "OtherBalancePage":
                        Detail = new NavigationPage(new OtherBalancePage(msisdn, catcode, false));
                        break;
                    // Credentials and token are deleted before the main page is replaced, which
                    // drops this menu and its navigation stack.
                    case "MainPage":
                        storeService.DeleteCredentials();
                        storeService.DeleteToken();
						Application.Current.MainPage =  new NavigationPage(new MainPage()) ;
                        break;

                }
                 
                // Clearing the selection lets the user pick the same entry again; without it,
                // choosing the highlighted entry would not raise the event.
                masterPage.ListView.SelectedItem = null;
                // Hides the menu so the newly chosen detail page is visible.
                IsPresented = false;
            }
        }
    }
}
