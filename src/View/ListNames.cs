/*
 * Builds a page that lists offers as tappable tiles and, when one is tapped, confirms and submits
 * that offer to a remote endpoint. The constructor puts a title and one tile per offer pair into a
 * grid. Each tile's tap command passes the pair's value to OnClicked, and a shared flag lets only
 * one submission run at a time. OnClicked reads the stored credentials and the device identifier,
 * may ask for confirmation, and posts a form-encoded request. It then shows the server's message,
 * pops the page, and replaces the app's main page when the returned code is in the configured
 * error list.
 */
using System;
using System.Collections.Generic;
using dorsario._1.LocaleFiles;
using Plugin.Connectivity;
using Plugin.Permissions;
using SlideOverKit;
using Xamarin.Forms;
using System.Linq;
using dorsario._1.ViewModel;
using System.Threading.Tasks;

namespace dorsario._1.View
{
    public class ListNames : ContentPage
    {
        /// <summary>
        /// Supplies every label, popup text, color, endpoint setting and flag this page reads.
        /// </summary>
        private PropertyConfig propertyConfig = new PropertyConfig();
        /// <summary>
        /// True while a tap's OnClicked is being awaited, so taps on any tile return at once until
        /// that submission finishes.
        /// </summary>
        private bool disable = false;
        private CommonUtils commonUtil= new CommonUtils();

        public Action HideMenuAction { get; set; }
        public Action ShowMenuAction { get; set; }
        public SlideMenuView SlideMenu { get; set; }

        /// <summary>
        /// Seeded by the constructor but overwritten from the credentials service on every tap, so
        /// the posted MSISDN is the stored user name, not this argument.
        /// </summary>
        private string msisdnNumber;
        private string catcode;
        private string subsMsisdn;
        private string amount;
        private Dictionary<string, string> origProductSelector;

        public ListNames(string msisdnNumber, string subsMsisdn, Dictionary<string, string> origProductSelector, string amount, Dictionary<Offer, Offer> offerSelector, string catcode, bool isLocatedSidemenu)
        {
            this.msisdnNumber = msisdnNumber;
            this.catcode = catcode;
            this.subsMsisdn = subsMsisdn;
            this.amount = amount;
            this.origProductSelector = origProductSelector;
            var selectedLang = AppResources.Culture.Name;
            // Each key supplies the text shown on a tile, and its paired value is the offer a tap
            // submits.
            List<KeyValuePair<Offer, Offer>> offers = offerSelector.ToList();
            Grid myGrid = new Grid
            {
                BackgroundColor = Color.White,
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height= GridLength.Auto
                    },
                },
                ColumnDefinitions = {
                    new ColumnDefinition {
                        Width = GridLength.Auto
                    }
                },
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                ColumnSpacing = 50,
                RowSpacing = 10
                
            };

            // Row 0 holds the title, so offer tiles start at row 1.
            int Grid_Row = 0, Grid_Col = 0;
            myGrid.Children.Add(new StackLayout
                {
                    Children =
                    {
                        new StackLayout { 
                            Children = {
                                new Label { 
                                    Text = propertyConfig.IRISOffersPage_Label,
                                    TextColor = Color.FromHex("ef0e0b"),
                                    HorizontalOptions = LayoutOptions.Center,
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalTextAlignment=TextAlignment.Center,
                                    FontSize = 25,
                                    FontAttributes = FontAttributes.Bold,
                                },
                            }
                        },
                    },
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 10,
                    Padding = new Thickness(30, 30, 30, 30),
                },
                Grid_Col, Grid_Row
                );
            Grid_Row++;

            foreach (var menuItem in offers)
            {
                // Joins the retailer message, a comma, the commission tag, a dollar sign and the
                // commission. For example, "Gold" with tag "Bonus " and commission 2 shows
                // "Gold,Bonus $2".
                Label offerName = new Label{
                        Text = menuItem.Key.RetailerMessage + "," + propertyConfig.CommissionTag + "$" + menuItem.Key.Commission,
                        TextColor = Color.FromHex("000000"),
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontSize = 20,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                };
                StackLayout layout = new StackLayout {
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            // The foreach variable is a fresh variable on each pass, so each
                            // tile's command submits its own pair's value rather than the last
                            // one.
                            Command = new Command(async (o) =>
                                {
                                    if (disable)
                                        return;
                                    disable = true;
                                    await OnClicked(menuItem.Value);
                                    // OnClicked catches its own exceptions, so the flag is cleared
                                    // after every completed tap.
                                    disable = false;
                                }),
                        }
                    },
                    BackgroundColor = propertyConfig.dashboardPage_gridColor,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Padding = new Thickness(10, 10, 10, 10),
                    WidthRequest = 300,
                    Children =
                    {
                        new StackLayout
                        {
                            Children =
                            {
                                new StackLayout
                                {
                                    Children =
                                    {
                                        offerName,
                                    }
                                }
                            },
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                        }
                    },
                };
                myGrid.Children.Add( layout, Grid_Col, Grid_Row);

                // Only a culture named exactly "ar" takes this branch. There the column steps 0 to
                // -1, wraps to 1 and advances the row, then steps 1 to 0 with no row change.
                // Offers therefore land at (0,1), (1,2), (0,2), (1,3) and so on. In the other
                // branch the column reaches 1, is reset to 0 and the row advances, so each offer
                // gets its own row in column 0.
                if (selectedLang.Equals("ar"))
                {
                    Grid_Col--;
                    if (Grid_Col < 0)
                    {
                        Grid_Col = 1;
                        Grid_Row++; }
                }
                else
                {
                    Grid_Col++;
                    if (Grid_Col == 1)
                    {
                        Grid_Col = 0;
                        Grid_Row++;
                    }
                }
            }

            Content = myGrid;
        }

        async Task OnClicked(Offer offer)
        {
            try
            {
                ICredentialsService credentialsService = DependencyService.Get<ICredentialsService>();

                IDevice device = DependencyService.Get<IDevice>();
                msisdnNumber = credentialsService.UserName;
                string identifier = device.GetIdentifier();
                string password = credentialsService.Password;
                // The hash sent is the device identifier itself, so the IMEI and MHASH fields
                // carry the same value.
                string MHash = identifier;
                string token = credentialsService.Token;
                var langCode = propertyConfig.langCode;
                // An offer without an ID only gets an alert, and no request is made.
                if (offer.OfferID == null)
                {
                    await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupIRISOffersMsg, propertyConfig.popupOk);
                }
                else
                {
                    var result = true;
                    var confMsg = "";
                    // When confirmation is off, result stays true and the request goes ahead
                    // without a prompt. For a service other than RC or VAS the prompt is shown
                    // with an empty message.
                    if (propertyConfig.popupConfirmTxnReq)
                    {
                        if ("RC".Equals(offer.Service))
                        {
                            confMsg = propertyConfig.popupConfirmTxnMsgRecharge;
                            // The template's "#" marks become the subscriber number and its "&"
                            // marks become the amount. For example, "Send & to #?" becomes "Send 5
                            // to 555123?".
                            confMsg = confMsg.Replace("#", subsMsisdn);
                            confMsg = confMsg.Replace("&", offer.Amount);
                        }
                        else if ("VAS".Equals(offer.Service))
                        {
                            confMsg = propertyConfig.popupConfirmTxnMsgVAS;
                            confMsg = confMsg.Replace("#", subsMsisdn);
                            confMsg = confMsg.Replace("&", offer.PackageName);
                        }

                        result = await DisplayAlert(propertyConfig.popupConfirmation, confMsg, propertyConfig.popupYes, propertyConfig.popupNo);
                    }

                    if (result)
                    {
                        // With no connection an alert is shown and nothing is sent.
                        if (CrossConnectivity.Current.IsConnected)
                        {
                            IsBusy = true;
                            var IP = propertyConfig.ip;
                            var port = propertyConfig.port;
                            // The comma in the commission's text form is swapped for a dot, so a
                            // value rendered "2,5" under a comma-decimal culture is sent as "2.5".
                            var urlReq = propertyConfig.urlIris + "&BONUS=" + offer.Commission.ToString().Replace(",", ".") + "&OFFERID=" + offer.OfferID + "&REFNUM=1";
                            var postData = "";
                            // Only RC and VAS build parameters. Any other service sends an empty
                            // postData.
                            if ("RC".Equals(offer.Service))
                                postData = "TYPE=RC&MSISDN=" + msisdnNumber + "&IMEI=" + identifier + "&MHASH=" + MHash + "&TOKEN=" + token + "&PIN=" + password + "&MSISDN2=" + subsMsisdn + "&AMOUNT=" + offer.Amount + "&SELECTOR=1&LANGUAGE1=" + langCode + "&LANGUAGE2=" + langCode;
                            else if ("VAS".Equals(offer.Service))
                                postData = "TYPE=VAS&MSISDN=" + msisdnNumber + "&IMEI=" + identifier + "&MHASH=" + MHash + "&TOKEN=" + token + "&PIN=" + password + "&MSISDN2=" + subsMsisdn + "&AMOUNT=VAS_BLNK_AMT&SELECTOR=" + offer.SelectorID + "&LANGUAGE1=" + langCode + "&LANGUAGE2=" + langCode;
                            string response = await ExtApiRequestor.hitExtApi(IP, port, urlReq, postData, this);

                            // A null response skips every alert; IsBusy is cleared here, or by the
                            // outer catch when the request throws.
                            IsBusy = false;
                            if (response != null)
                            {
                                try
                                {
                                    // Fields are split on '&'. Part 2 gives the message text after
                                    // its '=', and part 1 gives the response code. For example,
                                    // "x&c=07&m=Done" shows "Done" and checks code "07". Text
                                    // after a second '=' in the message part is dropped.
                                    string[] responseParts = response.Split('&');
                                    string message = responseParts[2];
                                    string[] msgText = message.Split('=');
                                    message = msgText[1];
                                    var arrayErrors = propertyConfig.errorCodeList;
                                    string status = responseParts[1];
                                    await DisplayAlert(propertyConfig.popupResponse, message, propertyConfig.popupOk);
                                    
                                    string[] statusText = status.Split('=');
                                    string responseCode = statusText[1];
                                    // The page is popped only after the message alert is
                                    // dismissed. If the status part has no '=', the index error
                                    // fires first, so the page stays and the error popup appears.
                                    await Navigation.PopAsync();
                                    if (arrayErrors.Contains(responseCode))
                                    {
                                        // A code found in the error list clears the stored
                                        // credentials and token before the app is reset.
                                        credentialsService.DeleteCredentials();
                                        credentialsService.DeleteToken();

                                        // Replacing the application's main page discards the whole
                                        // navigation stack, including the page just returned to.
                                        Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new dorsario._1.MainPage());
                                    }

                                }
                                catch (Exception) {
                                    offer = null;
                                    // Reached when the response has fewer than three '&'-separated
                                    // parts or a part lacks '='. The message alert may already
                                    // have been shown by then.
                                    await DisplayAlert(propertyConfig.popupError, propertyConfig.popupErrorResponse, propertyConfig.popupOk);
                                }
                            }

                        }
                        else
                        {
                            offer = null;
                            await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupNoInterntMsg, propertyConfig.popupOk);
                        }  
                        
                    }
                    else {
                        offer = null;
                    }
                }
            }
            catch(Exception)
            {
                offer = null;
                // Clears the busy indicator when the request or anything before it throws, since
                // the line after the request is then skipped.
                IsBusy = false;
                await DisplayAlert(propertyConfig.popupError, propertyConfig.popupGeneralError, propertyConfig.popupOk);
            }
        }
    }
}
