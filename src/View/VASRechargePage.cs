/*
 * Lets the user pick a product and a sub-product from nested dictionaries, enter a mobile number
 * and submit a VAS recharge. The constructor fills the first picker from the outer dictionary keys
 * and hooks selection handlers that store the chosen inner dictionary, sub-product name and its
 * "selector-amount" string in fields, which OnButtonClicked reads later. When IrisOffersAllowed is
 * set, the click first posts a JSON offer query. Status 0 with several offers opens ListNames;
 * anything else falls back to a direct form-encoded request through ExtApiRequestor. Most outcomes
 * end by clearing the form and enabling the button again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

using Xamarin.Forms;
using dorsario._1.ViewModel;
using dorsario._1.Behaviors;
using dorsario._1.LocaleFiles;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SlideOverKit;

namespace dorsario._1.View
{
	public partial class VASRechargePage : ContentPage , IMenuContainerPage
	{
		/// <summary>
		/// Only the Arabic hamburger toolbar item calls these two actions, through null-conditional
		/// calls, so an unset action does nothing.
		/// </summary>
		public Action HideMenuAction { get; set; }
		public Action ShowMenuAction { get; set; }
		/// <summary>
		/// Created only in the Arabic side-menu branch, the same branch that adds the toolbar
		/// command reading SlideMenu.IsShown.
		/// </summary>
		public SlideMenuView SlideMenu { get; set; }

		CommonUtils commonUtils = new CommonUtils();
		string userMsisdn;
		string catCode;
		string subProductName;
		string selectorName;
		/// <summary>
		/// Expected as "selector-amount": for example "12-50" sends SELECTOR 12 and Amount 50.
		/// </summary>
		string selectorAndAmount;
		Dictionary<string, string> subProductSelector = new Dictionary<string, string>();
		/// <summary>
		/// Product names map to inner dictionaries of sub-product display names and
		/// "selector-amount" strings. Picker positions are matched to entries with ElementAt, so
		/// items must be added in key enumeration order.
		/// </summary>
		Dictionary<string, Dictionary<string, string>> productSelector = new Dictionary<string, Dictionary<string, string>>();
		/// <summary>
		/// Not read on this page; it is handed unchanged to ListNames.
		/// </summary>
		Dictionary<string, string> origProductSelector = new Dictionary<string, string>();

		PropertyConfig propertyConfig = new PropertyConfig();

		/// <summary>
		/// Does no setup; the pickers and fields are filled only by the other constructor.
		/// </summary>
		public VASRechargePage()
		{
			
		}
		/// <summary>
		/// Picking product index i takes the i-th inner dictionary and lists its keys in subpicker.
		/// A cleared selection (-1) hides subpicker instead.
		/// </summary>
		public void picker_OnSelectedIndexChanged(object sender, EventArgs e)
		{
			if (picker.SelectedIndex >= 0)
			{
				subpicker.IsVisible = true;

				subProductSelector = productSelector.Values.ElementAt(picker.SelectedIndex);
				selectorName = productSelector.Keys.ElementAt(picker.SelectedIndex);
				// Cleared first so that keys from a previously chosen product do not pile up.
				subpicker.Items.Clear();
				foreach (string key in subProductSelector.Keys)
				{
					subpicker.Items.Add(key);
				}

			}
			else
			{
				subpicker.IsVisible = false;
			}
		}
		/// <summary>
		/// Locks the product picker while a sub-product is chosen, so subProductSelector cannot
		/// change under the stored sub-product values. Resetting subpicker to -1 unlocks it.
		/// </summary>
		public void subpicker_OnSelectedIndexChanged(object sender, EventArgs e)
		{
			if (subpicker.SelectedIndex >= 0)
				picker.IsEnabled = false;
			else
				picker.IsEnabled = true;
		}

		public VASRechargePage(string userMsisdn, Dictionary<string, Dictionary<string, string>> productSelector, string catcode, Dictionary<string, string> productOrigSelector, Boolean isLocatedSidemenu)
		{
			this.userMsisdn = userMsisdn;
			this.productSelector = productSelector;
			this.origProductSelector = productOrigSelector;
			this.catCode = catcode;
			InitializeComponent();
			BindingContext = propertyConfig;
			// Only the exact culture name "ar" changes the toolbar; other cultures keep the
			// default back button.
			string culture = AppResources.Culture.Name;
			if (culture.Equals("ar"))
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
					ToolbarItems.Add(new ToolbarItem
					{
						Icon = propertyConfig.rightArrow,
						Order = ToolbarItemOrder.Primary,
						Command = new Command(async () => await Navigation.PushAsync(new DashBoardPage(userMsisdn, catcode)))
					});
				}
			}
			// Added in Keys order, so picker index i lines up with ElementAt(i) in the handlers.
			foreach (string key in productSelector.Keys)
			{
				picker.Items.Add(key);
			}
			// Stores the chosen product but leaves subpicker's items alone; a -1 selection keeps
			// the previous values.
			picker.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				if (picker.SelectedIndex >= 0)
				{
					subProductSelector = productSelector.Values.ElementAt(picker.SelectedIndex);
					selectorName = productSelector.Keys.ElementAt(picker.SelectedIndex);
				}
			};
			// Reads name and "selector-amount" at the same index, so both come from one entry.
			subpicker.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				if (subpicker.SelectedIndex >= 0)
				{
					subProductName = subProductSelector.Keys.ElementAt(subpicker.SelectedIndex);
					selectorAndAmount = subProductSelector.Values.ElementAt(subpicker.SelectedIndex);
				}
			};
			// The indicator takes the page as its binding source rather than propertyConfig, so
			// its bindings resolve against page properties.
			indicator.BindingContext = this;
		}

		async void OnButtonClicked(object button, EventArgs args)
		{
			Button sender = (Button)button;
			try
			{
				var device = Xamarin.Forms.DependencyService.Get<IDevice>();
				ICredentialsService storeService = DependencyService.Get<ICredentialsService>();
				// Replaces the constructor's userMsisdn with the stored user name; this value
				// becomes RetailerNumber and MSISDN.
				userMsisdn = storeService.UserName;
				Boolean answer;
				string imei = device.GetIdentifier();
				string rechargeMsisdn = MobileNum.Text;
				string rechargePin = storeService.Password;
				string MHASH = imei;
				string Token = storeService.Token;
				string langCode = propertyConfig.langCode;

				// Validation runs in order: number, then product, then sub-product. Each shows one
				// alert and stops before the button is disabled.
				if (String.IsNullOrEmpty(rechargeMsisdn))
				{
					await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupMobilNumMsg, propertyConfig.popupOk);
				}
				else if (picker.SelectedIndex == -1)
				{
					await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupProductMsg, propertyConfig.popupOk);
				}
				else if (subpicker.SelectedIndex == -1)
				{
					await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupSubProductMsg, propertyConfig.popupOk);
				}
				else
				{
					// Defaults to true so the request goes ahead when no confirmation popup is
					// configured.
					answer = true;
					// Blocks repeat taps while requests run; the paths below enable the button
					// again.
					sender.IsEnabled = false;
					Boolean irisOffersLoad = propertyConfig.IrisOffersAllowed;
					IsBusy = true;
					if (irisOffersLoad)
					{
						Dictionary<Offer, Offer> irisOffersSelector = new Dictionary<Offer, Offer>();
						string dataResult = "";
						var jsonObj = new JObject();
						jsonObj.Add("RetailerNumber", propertyConfig.IrisNetworkPrefix + userMsisdn);
						jsonObj.Add("Channel", propertyConfig.IrisChannelName);
						// selectorAndAmount must contain a '-'; otherwise index 1 throws and the
						// outer catch shows the general error.
						jsonObj.Add("Amount", selectorAndAmount.Split('-')[1]);
						jsonObj.Add("RetailerLang", "es");
						jsonObj.Add("Service", "VAS");
						jsonObj.Add("SelectorID", selectorAndAmount.Split('-')[0]);
						jsonObj.Add("password", propertyConfig.IrisPassword);
						jsonObj.Add("pin", rechargePin);
						jsonObj.Add("DisplayMessage", subProductName);
						jsonObj.Add("SubscriberLang", "es");
						jsonObj.Add("SubscriberNumber", propertyConfig.IrisNetworkPrefix + rechargeMsisdn);
						jsonObj.Add("username", propertyConfig.IrisUsername);
						using (HttpClient client = new HttpClient())
						{
							// IrisTimeout is a millisecond count held as text, so "30000" gives 30
							// seconds. This parse sits outside the inner try, so bad text reaches
							// the outer catch.
							client.Timeout = TimeSpan.FromMilliseconds(Double.Parse(propertyConfig.IrisTimeout));
							try
							{
								HttpContent content = new StringContent(jsonObj.ToString(), UTF8Encoding.UTF8, "application/json");
								// Awaited, so the page stays responsive while waiting; a failure is
								// caught below.
								using (HttpResponseMessage response = await client.PostAsync(propertyConfig.IrisURL, content))
								using (HttpContent responseContent = response.Content)
								{
									dataResult = await responseContent.ReadAsStringAsync();
								}
								// Status 0 with more than one offer opens the list page. One
								// offer, a non-zero status or any exception sets irisOffersLoad
								// false and drops to the direct request.
								var result = JsonConvert.DeserializeObject<IRISItems>(dataResult);
								if (result.StatusCode == 0)
								{
									if (result.Offers.Count > 1)
									{
										foreach (var offer in result.Offers)
										{
											// Each offer is both key and value. A duplicate key
											// makes Add throw, which the catch below turns into
											// the fallback.
											irisOffersSelector.Add(offer, offer);
										}
										sender.IsEnabled = true;
										IsBusy = false;
										// Reset before navigating, so the form is empty when the
										// user comes back.
										picker.SelectedIndex = -1;
										subpicker.SelectedIndex = -1;
										picker.IsEnabled = true;
										MobileNum.Text = "";
										await Navigation.PushAsync(new ListNames(userMsisdn, rechargeMsisdn, origProductSelector, selectorAndAmount.Split('-')[1], irisOffersSelector, catCode, false) { BackgroundColor = Color.White });
									}
									else
									{
										irisOffersLoad = false;
									}
								}
								else
								{
									irisOffersLoad = false;
								}
							}
							catch (AggregateException)
							{
								irisOffersLoad = false;
							}
							catch (Exception e)
							{
								irisOffersLoad = false;
								if (e is TimeoutException)
								{
									irisOffersLoad = false;
								}
							}
						}
					}
					// Reached when offers are off or the offer query fell back.
					if (!irisOffersLoad)
					{

						if (propertyConfig.popupConfirmTxnReq)
						{
							var confirmMessage = propertyConfig.popupConfirmTxnMsgVAS;
							// In the template, '#' takes the recharge number and '&' takes the
							// sub-product name.
							confirmMessage = confirmMessage.Replace("#", rechargeMsisdn);
							string[] subProductNameSplit = subProductName.Split('-');
							// Both branches put in the same sub-product name, so the number of '-'
							// parts does not change the message.
							if (subProductNameSplit.Length > 2)
								confirmMessage = confirmMessage.Replace("&", subProductName);
							else
								confirmMessage = confirmMessage.Replace("&", subProductName);
							answer = await DisplayAlert(propertyConfig.popupConfirmation, confirmMessage, propertyConfig.popupYes, propertyConfig.popupNo);

						}

						if (answer)
						{
							if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
							{
								IsBusy = true;
								string Ip = propertyConfig.ip;
								string port = propertyConfig.port;
								string url = propertyConfig.url;
								// AMOUNT carries the fixed text VAS_BLNK_AMT, and only the part
								// before '-' goes in SELECTOR. Both language fields use langCode.
								string postData = "TYPE=VAS&MSISDN=" + userMsisdn + "&IMEI=" + imei + "&MHASH=" + MHASH + "&TOKEN=" + Token + "&PIN="  + rechargePin + 
									"&MSISDN2=" + rechargeMsisdn + "&AMOUNT=VAS_BLNK_AMT&SELECTOR=" + selectorAndAmount.Split('-')[0]
 								+ "&LANGUAGE1=" + langCode + "&LANGUAGE2=" + langCode;
								string result = await ExtApiRequestor.hitExtApi(Ip, port, url, postData, this);
								IsBusy = false;
								// A null result enables the button again and leaves the form filled.
								sender.IsEnabled = true;
								if (result != null)
								{
									try
									{
										sender.IsEnabled = true;

										picker.SelectedIndex = -1;
										subpicker.SelectedIndex = -1;
										picker.IsEnabled = true;
										// The reply is read as '&'-separated key=value pairs, with
										// the status in the second and the message in the third.
										// "A=1&S=105&M=Done" gives status 105 and message Done.
										// Fewer parts throw, and the catch shows the
										// error-response alert.
										string[] text = result.Split('&');
										string message = text[2];
										string[] msgText = message.Split('=');
										message = msgText[1];
										MobileNum.Text = "";
										// The message is shown before the status is checked, so an
										// error-code reply still displays its text first.
										await DisplayAlert(propertyConfig.popupResponse, message, propertyConfig.popupOk);
										string[] errors = propertyConfig.errorCodeList;
										string status = text[1];
										string[] statusText = status.Split('=');
										status = statusText[1];
										// A status listed in errorCodeList deletes the stored
										// credentials and token and makes a new MainPage the root
										// page.
										if (errors.Contains(status))
										{
											storeService.DeleteCredentials();
											storeService.DeleteToken();
											Application.Current.MainPage = new NavigationPage(new MainPage());
										}
									}
									catch (Exception)
									{
										sender.IsEnabled = true;
										IsBusy = false;
										picker.SelectedIndex = -1;
										subpicker.SelectedIndex = -1;
										picker.IsEnabled = true;
										MobileNum.Text = "";
										await DisplayAlert(propertyConfig.popupError, propertyConfig.popupErrorResponse, propertyConfig.popupOk);
									}
								}
							}

							else
							{
								// No connection: the form is reset and the no-internet alert
								// shown, without any request.
								sender.IsEnabled = true;
								IsBusy = false;

								picker.SelectedIndex = -1;
								subpicker.SelectedIndex = -1;
								picker.IsEnabled = true;
								MobileNum.Text = "";
								await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupNoInterntMsg, propertyConfig.popupOk);
							}
						}
						else
						{
							// The user declined the confirmation, so the form is reset with no
							// alert.
							sender.IsEnabled = true;
							IsBusy = false;

							picker.SelectedIndex = -1;
							subpicker.SelectedIndex = -1;
							picker.IsEnabled = true;
							MobileNum.Text = "";
						}
					}
				}

			}
			catch (Exception)
			{
				// Any unhandled failure above, including a malformed selector string or timeout
				// text, lands here. The form is reset and the general error is shown.
				sender.IsEnabled = true;
				IsBusy = false;
				picker.SelectedIndex = -1;
				subpicker.SelectedIndex = -1;
				picker.IsEnabled = true;
				MobileNum.Text = "";
				await DisplayAlert(propertyConfig.popupError, propertyConfig.popupGeneralError, propertyConfig.popupOk);
			}
		
		}
	}
}
