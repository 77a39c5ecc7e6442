/*
 * Builds the navigation data and the value-added and DTH product screens for a logged-in user.
 * OnVASRechargeClicked sends a VASSERVICE request through ExtApiRequestor.hitExtApi. It splits the
 * reply on '&', '=', '|' and '#' into dictionaries and pushes either DTHRechargePage or
 * VASRechargePage with them. getMenuList is the one catalogue of menu entries, keyed by page name.
 * getSideMenuList and getDashboardMenuList pick a comma-separated page list from PropertyConfig by
 * category code and keep only the names found in that catalogue, in configured order. Labels,
 * icons, server settings and alert texts all come from the PropertyConfig instance held by each
 * CommonUtils.
 */
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace dorsario._1.ViewModel
{
    public class CommonUtils
    {
        public static INavigation Navigation { get; }

        /// <summary>
        /// Supplies the server address, alert texts, menu labels and icons, and the per-category
        /// page lists; one is created for each CommonUtils instance.
        /// </summary>
        private PropertyConfig propertyConfig = new PropertyConfig();

        /// <summary>
        /// Fetches the product list for msisdnNumber and opens the matching recharge page. isDTH
        /// sets both the ISDTH flag sent to the server and which page and dictionary shape are
        /// built. Nothing is pushed when the device is offline, when the request returns null, or
        /// when parsing throws; each of those cases ends with an alert instead.
        /// </summary>
        public async Task OnVASRechargeClicked(string msisdnNumber, Page page, string catcode, bool islocatedSideMenu, bool isDTH)
        {
            // In the DTH path this maps product code to value; in the VAS path it is reused as the
            // inner dictionary of whichever group was created last.
            Dictionary<string, string> productDict = new Dictionary<string, string>();
            // VAS only: maps a group name (third '#' field) to a dictionary of product code to the
            // second and fourth fields joined by '-', e.g. "P1#Pack#G1#30" gives
            // subProductDict["G1"]["P1"] = "Pack-30".
            Dictionary<string, Dictionary<string, string>> subProductDict = new Dictionary<string, Dictionary<string, string>>();
            ICredentialsService storeService = DependencyService.Get<ICredentialsService>();
            IDevice device = DependencyService.Get<IDevice>();
            // VAS only: reverse lookup from the second field back to the product code, e.g. "Pack"
            // to "P1" for the example above.
            Dictionary<string, string> productOrigDict = new Dictionary<string, string>();
            string imei = device.GetIdentifier();
            // MHASH is sent with the same value as IMEI.
            string MHASH = imei;
            string Token = storeService.Token;
            // This check only gates sending the request; hitExtApi separately checks that the
            // server host and port are reachable before posting.
            if (CrossConnectivity.Current.IsConnected)
            {
                string Ip = propertyConfig.ip, port = propertyConfig.port, url = propertyConfig.url;
                // Values are concatenated as they are, without encoding; ISDTH is sent as "True"
                // or "False" from bool.ToString().
                string postData = "TYPE=VASSERVICE&MSISDN=" + msisdnNumber + "&IMEI=" + imei + "&MHASH=" + MHASH + "&TOKEN=" + Token + "&ISDTH=" + isDTH.ToString();
                // hitExtApi returns null after showing its own alert when the server is
                // unreachable or the request throws; a null result skips all parsing below.
                string result = await ExtApiRequestor.hitExtApi(Ip, port, url, postData, page);
                await page.DisplayAlert(propertyConfig.popupAlert, result, propertyConfig.popupOk);
                if (result != null)
                {
                    try
                    {
                        // Drops the two-character terminator, then expects '&'-separated fields,
                        // with the product list in the third field as key=value. Fewer than three
                        // fields, or no '=', throws IndexOutOfRangeException, which the catch
                        // below turns into the error alert.
                        result = result.Substring(0, result.Length - 2);
                        string[] responseParts = result.Split('&');
                        string message = responseParts[2];
                        string[] msgText = message.Split('=');
                        message = msgText[1];
                        await page.DisplayAlert(propertyConfig.popupAlert, message, propertyConfig.popupOk);
                        // Products are '|'-separated, and each product's fields are
                        // '#'-separated.
                        string[] products = message.Split('|');
                        for (int i = 0; i < products.Length; i++)
                        {
                            string[] selectors = products[i].Split('#');
                            // DTH products need at least two '#' fields, or the indexing throws
                            // into the catch. A repeated product code makes Dictionary.Add throw
                            // ArgumentException, which also ends in the error alert with no page
                            // pushed.
                            if (isDTH)
                            {
                                // Only the final product's second field is trimmed: if it contains
                                // '.', its last two characters are removed.
                                if (i == (products.Length - 1))
                                {
                                    if (selectors[1].Contains("."))
                                        selectors[1] = selectors[1].Substring(0, selectors[1].Length - 2);
                                }
                                productDict.Add(selectors[0], selectors[1]);
                            }
                            else
                            {
                                // VAS products with any field count other than four are skipped
                                // without error.
                                if (selectors.Length == 4)
                                {
                                    // A repeated second field throws here and aborts the whole
                                    // parse into the error alert.
                                    productOrigDict.Add(selectors[1], selectors[0]);
                                    // The first product of a group creates the group's dictionary,
                                    // and later products of the same group are added to it; a
                                    // repeated product code within a group throws.
                                    if (subProductDict.ContainsKey(selectors[2]))
                                    {
                                        Dictionary<string, string> groupDict;
                                        subProductDict.TryGetValue(selectors[2], out groupDict);
                                        groupDict.Add(selectors[0], selectors[1] + "-" + selectors[3]);
                                    }
                                    else
                                    {
                                        // productDict is replaced rather than cleared, so earlier
                                        // groups keep their own dictionaries.
                                        productDict = new Dictionary<string, string>();
                                        productDict.Add(selectors[0], selectors[1] + "-" + selectors[3]);
                                        subProductDict.Add(selectors[2], productDict);
                                    }
                                }
                            }

                        }
                        await page.DisplayAlert(propertyConfig.popupAlert, msisdnNumber + catcode + islocatedSideMenu.ToString(), propertyConfig.popupOk);
                        // Pages are pushed on the calling page's navigation stack, not on the
                        // static Navigation property.
                        if (isDTH)
                            await page.Navigation.PushAsync(new View.DTHRechargePage(msisdnNumber, productDict, catcode, islocatedSideMenu) { BackgroundColor = Color.White });
                        else
                            await page.Navigation.PushAsync(new View.VASRechargePage(msisdnNumber, subProductDict, catcode, productOrigDict, islocatedSideMenu) { BackgroundColor = Color.White });
                    }
                    catch (Exception)
                    {
                        // Reached on any parse or dictionary failure, and on any exception from
                        // building or pushing the pages inside the try.
                        await page.DisplayAlert(propertyConfig.popupError, propertyConfig.popupErrorResponse, propertyConfig.popupOk);
                    }
                }                
            }
            else
            {
                // Offline: no request is sent.
                await page.DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupNoInterntMsg, propertyConfig.popupOk);
            }
        }

        /// <summary>
        /// Builds a fresh set of 17 menu entries on every call, each keyed by the same string
        /// stored in its Pagename, so callers can look entries up by the page names used in
        /// configuration.
        /// </summary>
        public Dictionary<string, View.Hamburger.MasterPageItem> getMenuList()
        {
            Dictionary<string, View.Hamburger.MasterPageItem> menuItems = new Dictionary<string, View.Hamburger.MasterPageItem>();
            menuItems.Add("RechargePage", new View.Hamburger.MasterPageItem() { Title = propertyConfig.Label_Recharge, IconSource = propertyConfig.RechargeImage, Pagename = "RechargePage" });
            menuItems.Add("BillPayPage", new View.Hamburger.MasterPageItem() { Title = propertyConfig.Label_BillPay, IconSource = propertyConfig.BillPayImage, Pagename = "BillPayPage" });
            menuItems.Add("GiftRechargePage", new View.Hamburger.MasterPageItem() { Title = propertyConfig.Label_GiftRecharge, IconSource = propertyConfig.GiftRechargeImage, Pagename = "GiftRechargePage" });
            menuItems.Add("ElectronicVoucherPage", new View.Hamburger.MasterPageItem() { Title = propertyConfig.Label_Voucher, IconSource = propertyConfig.VoucherImage, Pagename = "ElectronicVoucherPage" });
            menuItems.Add("RechargeReversePage", new View.Hamburger.MasterPageItem() { Title = propertyConfig.Label_RechargeReverse, IconSource = propertyConfig.RechargeReverseImage, Pagename = "RechargeReversePage" });
            menuItems.Add("VASRechargePage", new View.Hamburger.MasterPageItem() { Title = propertyConfig.Label_VasRecharge, IconSource = propertyConfig.VasRechargeImage, Pagename = "VASRechargePage" });
            menuItems.Add("DTHRechargePage", new View.Hamburger.MasterPageItem() { Title = propertyConfig.Label_DTHRecharge, IconSource = propertyConfig.DTHRechargeImage, Pagename = "DTHRechargePage" });
            menuItems.Add("DashBoardPage", new View.Hamburger.MasterPageItem() { Title = propertyConfig.Label_Home, IconSource = propertyConfig.HomeImage, Pagename = "DashBoardPage" });
            menuItems.Add("RechargeStatusPage", new View.Hamburger.MasterPageItem() { Title = propertyConfig.Label_RechargStatus, IconSource = propertyConfig.RechargeStatusImage, Pagename = "RechargeStatusPage" });
            menuItems.Add("CommisionCalculatorPage", new View.Hamburger.MasterPageItem() { Title = propertyConfig.Label_CommisionCalc, IconSource = propertyConfig.CommisCalcImage, Pagename = "CommisionCalculatorPage" });
            menuItems.Add("TransferPage", new View.Hamburger.MasterPageItem() { Title = propertyConfig.Label_Transfer, IconSource = propertyConfig.TransferImage, Pagename = "TransferPage" });
            menuItems.Add("WithdrawPage", new View.Hamburger.MasterPageItem() { Title = propertyConfig.Label_Withdraw, IconSource = propertyConfig.WithdrawImage, Pagename = "WithdrawPage" });
            menuItems.Add("ReturnStockPage", new View.Hamburger.MasterPageItem() { Title = propertyConfig.Label_ReturnStock, IconSource = propertyConfig.ReturnStockImage, Pagename = "ReturnStockPage" });
            menuItems.Add("ReportsPage", new View.Hamburger.MasterPageItem() { Title = propertyConfig.Label_Reports, IconSource = propertyConfig.ReportsImage, Pagename = "ReportsPage" });
            menuItems.Add("OptionsPage", new View.Hamburger.MasterPageItem() { Title = propertyConfig.Label_Options, IconSource = propertyConfig.OptionsImage, Pagename = "OptionsPage" });
            menuItems.Add("OtherBalancePage", new View.Hamburger.MasterPageItem() { Title = propertyConfig.OtherBalancePage_Label, IconSource = propertyConfig.OtherBalanceImage, Pagename = "OtherBalancePage" });
            // The sign-out entry's title carries the version label after four spaces.
            menuItems.Add("MainPage", new View.Hamburger.MasterPageItem() { Title = propertyConfig.Label_Signout + "    " + propertyConfig.VersionLabel, IconSource = propertyConfig.SignoutImage, Pagename = "MainPage" });
            return menuItems;
        }

        /// <summary>
        /// Returns the side menu for a category: Dashboard first, then the configured pages in
        /// configured order, then the sign-out entry last.
        /// </summary>
        public List<View.Hamburger.MasterPageItem> getSideMenuList(string categoryCode)
        {
            List<View.Hamburger.MasterPageItem> menuItems = new List<View.Hamburger.MasterPageItem>();
            string sidemenuitems = null;
            // Codes match exactly and case-sensitively; any other code, e.g. "ret", falls through
            // to the generic Category_SideMenu_Pages list. A null categoryCode throws
            // NullReferenceException.
            if (categoryCode.Equals("RET"))
            {
                sidemenuitems = propertyConfig.Category_SideMenu_Retailer_Pages;
            }
            else if (categoryCode.Equals("DIST"))
            {
                sidemenuitems = propertyConfig.Category_SideMenu_Dist_Pages;
            }
            else if (categoryCode.Equals("SDIST"))
            {
                sidemenuitems = propertyConfig.Category_SideMenu_SubDist_Pages;
            }
            else if (categoryCode.Equals("SDIST2"))
            {
                sidemenuitems = propertyConfig.Category_SideMenu_SubDist2_Pages;
            }
            else if (categoryCode.Equals("SDIST3"))
            {
                sidemenuitems = propertyConfig.Category_SideMenu_SubDist3_Pages;
            }
            else if (categoryCode.Equals("SDIST4"))
            {
                sidemenuitems = propertyConfig.Category_SideMenu_SubDist4_Pages;
            }
            else if (categoryCode.Equals("SDIST5"))
            {
                sidemenuitems = propertyConfig.Category_SideMenu_SubDist5_Pages;
            }
            else if (categoryCode.Equals("SDIST6"))
            {
                sidemenuitems = propertyConfig.Category_SideMenu_SubDist6_Pages;
            }
            else if (categoryCode.Equals("SDIST7"))
            {
                sidemenuitems = propertyConfig.Category_SideMenu_SubDist7_Pages;
            }
            else if (categoryCode.Equals("DPOS"))
            {
                sidemenuitems = propertyConfig.Category_SideMenu_DistPos_Pages;
            }
            else if (categoryCode.Equals("IPOS"))
            {
                sidemenuitems = propertyConfig.Category_SideMenu_IvrPos_Pages;
            }
            else
            {
                sidemenuitems = propertyConfig.Category_SideMenu_Pages;
            }

            // Names are not trimmed, so " BillPayPage" with a leading space matches nothing and is
            // dropped; names absent from getMenuList are dropped the same way. E.g.
            // "RechargePage,Unknown" yields Dashboard, Recharge, sign-out.
            string[] pages = sidemenuitems.Split(',');
            Dictionary<string, View.Hamburger.MasterPageItem> menuList = getMenuList();
            // Dashboard and sign-out are added unconditionally, so a list that also names
            // DashBoardPage or MainPage shows them twice; a page listed twice in the configuration
            // also appears twice.
            menuItems.Add(menuList["DashBoardPage"]);
            foreach (string pageName in pages)
            {
                if (menuList.ContainsKey(pageName))
                {
                    menuItems.Add(menuList[pageName]);
                }
            }
            menuItems.Add(menuList["MainPage"]);
            return menuItems;
        }

        /// <summary>
        /// Uses the same category selection as getSideMenuList but reads the Category_Dashboard_*
        /// lists, without the fixed Dashboard and sign-out entries. It returns only configured
        /// pages found in getMenuList, in configured order, so a list where nothing matches gives
        /// an empty result.
        /// </summary>
        public List<View.Hamburger.MasterPageItem> getDashboardMenuList(string categoryCode)
        {
            List<View.Hamburger.MasterPageItem> menuItems = new List<View.Hamburger.MasterPageItem>();
            string sidemenuitems = null;
            if (categoryCode.Equals("RET"))
            {
                sidemenuitems = propertyConfig.Category_Dashboard_Retailer_Pages;
            }
            else if (categoryCode.Equals("DIST"))
            {
                sidemenuitems = propertyConfig.Category_Dashboard_Dist_Pages;
            }
            else if (categoryCode.Equals("SDIST"))
            {
                sidemenuitems = propertyConfig.Category_Dashboard_SubDist_Pages;
            }
            else if (categoryCode.Equals("SDIST2"))
            {
                sidemenuitems = propertyConfig.Category_Dashboard_SubDist2_Pages;
            }
            else if (categoryCode.Equals("SDIST3"))
            {
                sidemenuitems = propertyConfig.Category_Dashboard_SubDist3_Pages;
            }
            else if (categoryCode.Equals("SDIST4"))
            {
                sidemenuitems = propertyConfig.Category_Dashboard_SubDist4_Pages;
            }
            else if (categoryCode.Equals("SDIST5"))
            {
                sidemenuitems = propertyConfig.Category_Dashboard_SubDist5_Pages;
            }
            else if (categoryCode.Equals("SDIST6"))
            {
                sidemenuitems = propertyConfig.Category_Dashboard_SubDist6_Pages;
            }
            else if (categoryCode.Equals("SDIST7"))
            {
                sidemenuitems = propertyConfig.Category_Dashboard_SubDist7_Pages;
            }
            else if (categoryCode.Equals("DPOS"))
            {
                sidemenuitems = propertyConfig.Category_Dashboard_DistPos_Pages;
            }
            else if (categoryCode.Equals("IPOS"))
            {
                sidemenuitems = propertyConfig.Category_Dashboard_IvrPos_Pages;
            }
            else
            {
                sidemenuitems = propertyConfig.Category_Dashboard_Pages;
            }
            // Trimming and duplicates behave as in getSideMenuList.
            string[] pages = sidemenuitems.Split(',');
            Dictionary<string, View.Hamburger.MasterPageItem> menuList = getMenuList();            
            foreach (string pageName in pages)
            {
                if (menuList.ContainsKey(pageName))
                {
                    menuItems.Add(menuList[pageName]);
                }
            }
            return menuItems;
        }
    }
}
