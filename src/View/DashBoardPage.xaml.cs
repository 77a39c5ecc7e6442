/*
 * Builds a dashboard of tappable tiles in a grid from a menu list chosen by catcode. When the UI
 * culture name is "ar", it fills the columns right to left and adds a toolbar button that toggles
 * a right-side slide menu. Tapping a tile sends its page name to OnClicked, which pushes the
 * matching page with the same msisdn and catcode, or clears the stored credentials and token and
 * restarts at MainPage. The VAS and DTH tiles go through OnRechargeClicked, which posts a request
 * to an external API, parses the delimited reply into dictionaries and pushes the recharge page
 * built from them. While one tap's navigation is being awaited, further taps are ignored.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using dorsario._1.ViewModel;
using dorsario._1.Slideover;
using System.Threading.Tasks;
using SlideOverKit;
using System.Net.Http;
using Plugin.Connectivity;
using Newtonsoft.Json;
using dorsario._1.View.Hamburger;

namespace dorsario._1.View
{
    /// <summary>
    /// Holds a dashboard entry's text, icon, target page type and page name.
    /// </summary>
    public class DashBoardItems
    {
        public string Description { get; set; }
        public string IconSource { get; set; }
        public Type TargetType { get; set; }
        public string Pagename { get; set; }
    }

    public partial class DashBoardPage : ContentPage, IMenuContainerPage
    {

        /// <summary>
        /// Set to true when OnClicked starts and back to false after its awaited navigation, so a
        /// second tap that arrives during that await returns at once.
        /// </summary>
        bool _userTapped;
        /// <summary>
        /// Called through ?. in the toolbar command, so a null action does nothing instead of
        /// throwing.
        /// </summary>
        public Action HideMenuAction { get; set; }

        public Action ShowMenuAction { get; set; }

        /// <summary>
        /// Assigned only in the Arabic branch of the constructor, which is also the only branch
        /// that adds the toolbar item reading it.
        /// </summary>
        public SlideOverKit.SlideMenuView SlideMenu { get; set; }

        PropertyConfig propertyConfig = new PropertyConfig();
        CommonUtils commonUtil = new CommonUtils();

        /// <summary>
        /// Passed unchanged to every page this dashboard opens and into OnRechargeClicked.
        /// </summary>
        string msisdnNumber, catcode;

        public DashBoardPage(string msisdnNumber, string catcode)
        {
            this.msisdnNumber = msisdnNumber;
            this.catcode = catcode;
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, true);


            // The culture name is compared with exactly "ar" below, so any other name, including a
            // longer one, takes the left-to-right path.
            var locale = dorsario._1.LocaleFiles.AppResources.Culture.Name;

            Title = " " + propertyConfig.Dash_WelcomeLabel + " " + msisdnNumber;

            // Column where the next tile goes; the rows start at j below.
            int i = 0;

            // In Arabic, i starts at column 1 and the loop below walks the columns right to left.
            // A toolbar button toggles the right-side slide menu, which is only created in this
            // branch.
            if (locale.Equals("ar"))
            {
                i = 1;

                this.ToolbarItems.Add(new ToolbarItem
                {
                    Text = propertyConfig.HamburgerName,
                    Icon = propertyConfig.HamburgerImage,
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command(() =>
                    {
                        // The slide menu's current state picks which action the single toolbar
                        // button runs.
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

                SlideMenu = new RightSideMasterPage(msisdnNumber, catcode);
            }

            // The catcode chooses which items appear; each item supplies the IconSource, Title and
            // Pagename used for its tile.
            var menuList = commonUtil.getDashboardMenuList(catcode);

            // Only two star rows and two star columns are declared. Tiles placed at rows beyond 1
            // fall outside these definitions, and Grid adds them as auto-sized tracks.
            var grid = new Grid
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(10, 10, 10, 10),
                RowDefinitions =
                        {
                          new RowDefinition{Height=new GridLength(1, GridUnitType.Star)},
                          new RowDefinition{Height=new GridLength(1, GridUnitType.Star)}
                        },
                ColumnDefinitions =
                        {
                          new ColumnDefinition{Width=new GridLength(1, GridUnitType.Star)},
                          new ColumnDefinition{Width=new GridLength(1, GridUnitType.Star)}
                        }
            };

            var logo = new Image
            {
                Source = propertyConfig.DashboardImage,
                VerticalOptions = LayoutOptions.Start,
            };

            var imageStack = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 20, 20, 20),
                Children =
                {
                        logo,
                    }
            };

            // The logo takes row 0 across both columns, which is why the tile row counter j starts
            // at 1.
            grid.Children.Add(imageStack, 0, 0);
            Grid.SetColumnSpan(imageStack, 2);

            int j = 1;
            
            // Tiles fill two per row. With three items the left-to-right order is (0,1), (1,1),
            // (0,2) and the Arabic order is (1,1), (0,1), (1,2), given as (column, row).
            foreach (var menuItem in menuList)
            {
                var image = new Image { VerticalOptions = LayoutOptions.Start };
                image.Source = menuItem.IconSource;

                var label = new Label
                {
                    Text = menuItem.Title,
                    TextColor = Color.FromHex("222222"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontFamily = "Comic Sans MS",
                    FontSize = 20
            };

                var layout = new StackLayout
                {
                    GestureRecognizers = {
                        new TapGestureRecognizer
                        {
                            // The foreach variable is new on each pass, so each tile's command
                            // keeps its own item's Pagename.
                            Command = new Command(() => OnClicked(menuItem.Pagename))
                        }
                    },
                    WidthRequest = 100,
                    HeightRequest = 100,
                    BackgroundColor = propertyConfig.dashboardPage_gridColor,
                    Spacing = 0.4,
                    Padding = new Thickness(20, 20, 20, 20),
                    Children = {
                              new StackLayout{
                                    VerticalOptions =LayoutOptions.CenterAndExpand,
                                    Children = {image,
                                        new StackLayout{
                                        Children = {
                                            label}}}}}

                };
                // Adds the tile at column i and row j before the counters move to the next cell.
                grid.Children.Add(layout, i, j);
                // The left-to-right layout wraps after columns 0 and 1. The Arabic layout counts
                // down from 1 and wraps below 0, so it walks the same two columns, 1 then 0.
                if (locale.Equals("ar"))
                {
                    i--;
                    if (i < 0)
                    {
                        i = 1;
                        j = j + 1;
                    }
                }
                else
                {
                    i++;
                    if (i == 2)
                    {
                        i = 0;
                        j = j + 1;
                    }
                }
            }
            Content = grid;
        }


        /// <summary>
        /// Runs as async void from the tap command. Exceptions therefore surface on the UI context
        /// instead of reaching the caller. A page name that no case matches falls to the default
        /// and does nothing.
        /// </summary>
        private async void OnClicked(string pageName)
        {
            if (_userTapped)
                return;

            _userTapped = true;
            // Fetched for every tap but used only by the MainPage case.
            var storeService = DependencyService.Get<ICredentialsService>();

            switch (pageName)
            {
                case "RechargePage":

                    // Each pushed page gets the same msisdn and catcode and false as its third
                    // argument, and opens on a white background.
                    await Navigation.PushAsync(new RechargePage(msisdnNumber, catcode, false)
                    {
                        BackgroundColor = Color.White
                    });

                    break;
                case "BillPayPage":

                    await Navigation.PushAsync(new BillPayPage(msisdnNumber, catcode, false)
                    {
                        BackgroundColor = Color.White
                    });

                    break;
                case "GiftRechargePage":

                    await Navigation.PushAsync(new GiftRechargePage(msisdnNumber, catcode, false)
                    {
                        BackgroundColor = Color.White
                    });

                    break;
                case "ElectronicVoucherPage":

                    await Navigation.PushAsync(new ElectronicVoucherPage(msisdnNumber, catcode, false)
                    {
                        BackgroundColor = Color.White
                    });

                    break;
                case "RechargeReversePage":

                    await Navigation.PushAsync(new RechargeReversePage(msisdnNumber, catcode, false)
                    {
                        BackgroundColor = Color.White
                    });

                    break;
                case "VASRechargePage":
                    // The VAS and DTH tiles need a product list from the server first, so they go
                    // through OnRechargeClicked. The last argument chooses the mode, false here
                    // and true in the DTH case.
                    await OnRechargeClicked(msisdnNumber, this, catcode, false, false);

                    break;
                case "DTHRechargePage":
                    await OnRechargeClicked(msisdnNumber, this, catcode, false, true);

                    break;
                case "DashBoardPage":

                    // Pushes a fresh dashboard on top of this one instead of popping back to it.
                    await Navigation.PushAsync(new DashBoardPage(msisdnNumber, catcode)
                    {
                        BackgroundColor = Color.White
                    });

                    break;
                case "RechargeStatusPage":

                    await Navigation.PushAsync(new RechargeStatusPage(msisdnNumber, catcode, false)
                    {
                        BackgroundColor = Color.White
                    });

                    break;
                case "CommisionCalculatorPage":

                    await Navigation.PushAsync(new CommisionCalculatorPage(msisdnNumber, catcode, false)
                    {
                        BackgroundColor = Color.White
                    });

                    break;
                case "TransferPage":

                    await Navigation.PushAsync(new TransferPage(msisdnNumber, catcode, false)
                    {
                        BackgroundColor = Color.White
                    });

                    break;
                case "WithdrawPage":

                    await Navigation.PushAsync(new WithdrawPage(msisdnNumber, catcode, false)
                    {
                        BackgroundColor = Color.White
                    });

                    break;
                case "ReturnStockPage":

                    await Navigation.PushAsync(new ReturnStockPage(msisdnNumber, catcode, false)
                    {
                        BackgroundColor = Color.White
                    });

                    break;
                case "OtherBalancePage":

                    await Navigation.PushAsync(new OtherBalancePage(msisdnNumber, catcode, false)
                    {
                        BackgroundColor = Color.White
                    });

                    break;
                case "ReportsPage":

                    await Navigation.PushAsync(new ReportsPage(msisdnNumber, catcode, false)
                    {
                        BackgroundColor = Color.White
                    });

                    break;
                case "OptionsPage":

                    await Navigation.PushAsync(new OptionsPage(msisdnNumber, catcode, false)
                    {
                        BackgroundColor = Color.White
                    });

                    break;
                case "MainPage":
                    {
                        // Removes the stored credentials and token before the restart, so the new
                        // MainPage starts without them.
                        storeService.DeleteCredentials();
                        storeService.DeleteToken();
                        
                        // Replacing Application.Current.MainPage discards the whole current
                        // navigation stack.
                        Application.Current.MainPage = new NavigationPage(new MainPage());

                        break;
                    }


                default:
                    break;
            }
            // Reached after each case's await finishes, which lets the next tap through.
            _userTapped = false;
        }

        /// <summary>
        /// Alerts and the API call use the given page, but navigation goes through this dashboard's
        /// own Navigation. islocatedSideMenu is only passed on to the recharge page.
        /// </summary>
        public async Task OnRechargeClicked(string msisdnNumber, Page page, string catcode, bool islocatedSideMenu, bool isDTH)
        {
            Dictionary<string, string> productDict = new Dictionary<string, string>();

            Dictionary<string, Dictionary<string, string>> subProductDict = new Dictionary<string, Dictionary<string, string>>();

            var storeService = DependencyService.Get<ICredentialsService>();
            IDevice device = DependencyService.Get<IDevice>();

            Dictionary<string, string> productOrigDict = new Dictionary<string, string>();

            // imei

            string imei = device.GetIdentifier();
            // MHASH is sent with the same device identifier as IMEI.
            string MHASH = imei;
            string Token = storeService.Token;
            // With no connection, only the no-internet alert is shown and no request is made.
            if (CrossConnectivity.Current.IsConnected)
            {
                string Ip = propertyConfig.ip;
                string port = propertyConfig.port;
                var url = propertyConfig.url;
                string networkCode = propertyConfig.networkCode;
                 string postData ="";
                // The two branches build the same string, so the server learns the mode only from
                // ISDTH. bool.ToString writes that field as "True" or "False".
                if(isDTH)
                postData = "TYPE=VASSERVICE&MSISDN=" + msisdnNumber + "&IMEI=" + imei + "&MHASH=" + MHASH + "&TOKEN=" + Token + "&EXTNW=" + networkCode + "&ISDTH=" + isDTH.ToString() ;
                else
                    postData = "TYPE=VASSERVICE&MSISDN=" + msisdnNumber + "&IMEI=" + imei + "&MHASH=" + MHASH + "&TOKEN=" + Token + "&EXTNW=" + networkCode + "&ISDTH=" + isDTH.ToString();

                // When the requestor returns null, the method ends without an alert or navigation.
                var result = await dorsario._1.ViewModel.ExtApiRequestor.hitExtApi(Ip, port, url, postData, page);
                if (result != null)
                {
                    try
                    {
                        // The last two characters of the reply are cut off before it is split. A
                        // reply shorter than two characters throws, and the catch below reports
                        // it.
                        result = result.Substring(0, result.Length - 2);

                        // The product list is the value of the third '&' field, taken after its
                        // first '='. For "a=1&b=2&m=x#y|z#w" that gives the products "x#y" and
                        // "z#w".
                        String[] responseParts = result.Split('&');
                        String message;
                        message = responseParts[2];
                        String[] msgText = message.Split('=');
                        message = msgText[1];
                        String[] productList = message.Split('|');

                        for (int j = 0; j < productList.Length; j++)
                        {
                            // Each product's fields are separated by '#'.
                            String[] valueList = productList[j].Split('#');
                            if (isDTH)
                            {
                                

                                // In DTH mode only the last product is trimmed: if its second
                                // field contains '.', that field loses its last two characters.
                                if (j == productList.Length-1)
                                {
                                    if (valueList[1].Contains("."))
                                    {
                                        valueList[1] = valueList[1].Substring(0, valueList[1].Length - 2);
                                    }
                                }

                                // In DTH mode the map goes from field 0 to field 1. A duplicate
                                // field 0, or a product with fewer than two fields, throws and
                                // ends in the error alert.
                                productDict.Add(valueList[0], valueList[1]);
                            }
                            else
                            {
                                // VAS products with any field count other than four are skipped
                                // without an error.
                                if (valueList.Length == 4)
                                {
                                    // This reverse map goes from field 1 back to field 0. A
                                    // repeated field 1 throws and ends in the error alert.
                                    productOrigDict.Add(valueList[1], valueList[0]);

                                    // Products are grouped by field 2. Each group maps field 0 to
                                    // "field1-field3", so "P#N#G#10" becomes
                                    // subProductDict["G"]["P"] = "N-10".
                                    if (subProductDict.ContainsKey(valueList[2]))
                                    {

                                        Dictionary<string, string> groupDict;
                                       // This cannot miss, because ContainsKey was just checked,
                                       // so groupDict is never null here.
                                       subProductDict.TryGetValue(valueList[2], out groupDict);
                                        groupDict.Add(valueList[0], valueList[1] + "-" + valueList[3]);
                                    }
                                    else
                                    {
                                        // Each new group gets its own dictionary, so in VAS mode
                                        // productDict ends up pointing only at the most recent
                                        // group. The VAS page receives subProductDict, not
                                        // productDict.
                                        productDict = new Dictionary<string, string>();
                                        productDict.Add(valueList[0], valueList[1] + "-" + valueList[3]);
                                        subProductDict.Add(valueList[2], productDict);
                                    }
                                }
                            }
                        }

                        if (isDTH)
                        {
                            // The DTH page receives the flat map, and the VAS page receives the
                            // grouped map and the reverse map.
                            await Navigation.PushAsync(new DTHRechargePage(msisdnNumber, productDict, catcode, islocatedSideMenu)
                            {
                                BackgroundColor = Color.White
                            });
                        }
                        else
                        {

                            await Navigation.PushAsync(new VASRechargePage(msisdnNumber, subProductDict, catcode, productOrigDict, islocatedSideMenu)
                            {
                                BackgroundColor = Color.White
                            });
                        }
                    }

                   
                    catch (Exception)
                    {
                        // Any failure while parsing or pushing, such as a missing field, a bad
                        // index or a duplicate key, ends here with the same error alert.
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
