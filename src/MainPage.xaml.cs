/*
 * Runs the app's first screen. On first appearance it posts a version request and may offer a
 * download. A button switches the UI between Spanish and English by rebuilding the page. The main
 * button checks storage and phone permissions on newer Android, then validates the entered number
 * and pushes the PIN page. The static isAlert flag is shared by all instances and gates the
 * version check, and propertyConfig supplies the colors, texts, server address and app version
 * used at each step.
 */
using System;
using Android.OS;
using dorsario._1.LocaleFiles;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using System.Globalization;

namespace dorsario._1
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Shared by every MainPage instance. OnAppearing clears it, and the parameterless
        /// constructor leaves it unchanged, so after the first check it stays false unless
        /// MainPage(true) is built.
        /// </summary>
        public static bool isAlert = true;
        /// <summary>
        /// Shape of the version endpoint's reply. Only statusCode and dataObject are read below,
        /// and dataObject holds the latest version as a number.
        /// </summary>
        public class VersionItems
        {
            [JsonPropertyAttribute(PropertyName = "statusCode")]
            public int statusCode { get; set; }
            [JsonPropertyAttribute(PropertyName = "status")]
            public bool status { get; set; }
            [JsonPropertyAttribute(PropertyName = "successMsg")]
            public string successMsg { get; set; }
            [JsonPropertyAttribute(PropertyName = "formError")]
            public string formError { get; set; }
            [JsonPropertyAttribute(PropertyName = "dataObject")]

            public double dataObject { get; set; }
            [JsonPropertyAttribute(PropertyName = "globalError")]
            public string globalError { get; set; }
            [JsonPropertyAttribute(PropertyName = "parameters")]
            public string parameters { get; set; }
            [JsonPropertyAttribute(PropertyName = "fieldError")]
            public string fieldError { get; set; }
            [JsonPropertyAttribute(PropertyName = "messageCode")]
            public string messageCode { get; set; }
        }

        /// <summary>
        /// Set as the page's BindingContext and read for every text, color and server setting
        /// below.
        /// </summary>
        ViewModel.PropertyConfig propertyConfig = new ViewModel.PropertyConfig();
        /// <summary>
        /// Alert decides whether the next OnAppearing runs the version check; the locale toggle
        /// passes false so the rebuilt page does not check again.
        /// </summary>
        public MainPage(bool Alert) {
            isAlert = Alert;
            createMainPage();
        }
        public MainPage()
        {
         createMainPage();
        }
    
        /// <summary>
        /// Checks storage first, then phone, and requests each only when it is not already granted.
        /// It proceeds only when both end up granted. A refusal shows one alert, with storage
        /// taking precedence over phone, and an Unknown status shows nothing.
        /// </summary>
        private async void getPermission()
        {
            try
            {
                PermissionStatus storagestatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (storagestatus != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage });
                    storagestatus = results[Permission.Storage];
                }
                PermissionStatus phonestatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Phone);
                if (phonestatus != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Phone });
                    phonestatus = results[Permission.Phone];
                }
                
                if (storagestatus == PermissionStatus.Granted && phonestatus == PermissionStatus.Granted)
                {
                    validateAndMove();
                }
                else if (storagestatus != PermissionStatus.Granted && storagestatus != PermissionStatus.Unknown)
                {
                    await DisplayAlert(propertyConfig.AccessStorageDenied,propertyConfig.AccessDeniedMsg,propertyConfig.popupOk);
                }
                else if (phonestatus != PermissionStatus.Granted && phonestatus != PermissionStatus.Unknown)
                {
                    await DisplayAlert(propertyConfig.AccessPhoneDenied, propertyConfig.AccessDeniedMsg, propertyConfig.popupOk);
                }

            }catch(Exception)
            {
                await DisplayAlert(propertyConfig.popupError, propertyConfig.popupGeneralError, propertyConfig.popupOk);
            }
        }

        /// <summary>
        /// Labels the locale button with the other language. A culture of es-MX splits to es, so
        /// the button reads Inglés; en-US gives en, so it reads Español.
        /// </summary>
        void createMainPage() {
            InitializeComponent();
            this.BackgroundColor = propertyConfig.loginScrens_Bg_Color;
            this.BindingContext = propertyConfig;
            string currentLocale = AppResources.Culture.Name;
            if (currentLocale.Split('-')[0].Equals("es")) {
                enLocale.Text = "Inglés";
            }
            else
            {
                enLocale.Text = "Español";
            }
        }
       
        /// <summary>
        /// Switches between Spanish and en-US, judged by the language part of the current culture,
        /// as in createMainPage.
        /// </summary>
        void onChangeLocaleEnglish(object sender, EventArgs args) {
            string currentLocale = AppResources.Culture.Name;
            if (currentLocale.Split('-')[0].Equals("es"))
            {
                AppResources.Culture = new CultureInfo("en-US");
            }
            else
            {
                AppResources.Culture = new CultureInfo("es");
            }
            // The page is built anew after the culture change (a second InitializeComponent
            // would register its names twice); its constructor labels the button again.
            Application.Current.MainPage = new NavigationPage(new MainPage(false));
        }

         /// <summary>
         /// The version check is started but not awaited, so the flag is cleared and the font size
         /// set before the server replies.
         /// </summary>
         protected override void OnAppearing()
        {
            
            if (isAlert)
                VersionUpdate();
            isAlert = false;
            MediumLabel.FontSize = Device.GetNamedSize (NamedSize.Medium, typeof(Label));
        }

        private async void VersionUpdate()
        {
            // Any exception from the request, the parsing or the version number ends the check
            // without a message.
            try
            {
                string Ip = propertyConfig.ip;
                string port = propertyConfig.port;
                string appVersionUrl = propertyConfig.appVersionUrl;

                string hitUrl = "https://" + Ip + ":" + port + appVersionUrl;
                var userInfos = new VersionDetails();
                var jsonObj = JsonConvert.SerializeObject(userInfos);
                using (var client = new HttpClient())
                {

                    var content = new StringContent(jsonObj.ToString(), Encoding.UTF8, "application/json");
                    var request = new HttpRequestMessage
                    {
                        RequestUri = new Uri(hitUrl),
                        Method = HttpMethod.Post,
                        Content = content
                    };

                    var response = await client.SendAsync(request);
                    var dataResult = response.Content.ReadAsStringAsync().Result;

                    var data = JsonConvert.DeserializeObject<VersionItems>(dataResult);
                    // AppVersion is read as a plain double, so "1.2" is compared as the number 1.2
                    // against dataObject, whatever the device's culture.
                    double appVersion = Double.Parse(propertyConfig.AppVersion, CultureInfo.InvariantCulture);
                    // Only a 200 reply with a higher server version prompts. For example,
                    // dataObject 1.3 against AppVersion 1.2 shows the dialog, while an equal or
                    // lower version does nothing.
                    if (data.statusCode == 200)
                    {
                        if (data.dataObject > appVersion)
                        {
                            bool answer = await App.Current.MainPage.DisplayAlert(propertyConfig.popupAlert,propertyConfig.popupAppUpgrade,propertyConfig.AppVersionDownloadButton, propertyConfig.AppVersionSkipButton);
                            // True means the download button was chosen, which opens the package
                            // link in the system handler; skipping just continues.
                            if (answer)
                            {
                                Device.OpenUri(new Uri("https://downloads.example/torvetix/mobileapp/dorsario.x_1.Droid-Signed.apk"));
                            }
                            else
                            {
                                base.OnAppearing();
                            }

                        }
                    }
                    else
                    {
                        base.OnAppearing();
                    }
                }
            }
            catch (Exception){
            }   
        }

        async void OnButtonClicked(object sender, EventArgs args)
        {
            // Android versions before 6.0 (M) grant permissions at install time, so the runtime
            // request is skipped there.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                validateAndMove();
            }
            else
            {
                getPermission();
            }

        }
        /// <summary>
        /// A null or empty entry shows an alert and stays on this page. Otherwise the entry control
        /// itself, not its text, is handed to PinAuthPage.
        /// </summary>
        async void validateAndMove() {
            string msisdnNumber = etopMsisdn.Text;
            if (String.IsNullOrEmpty(msisdnNumber))
            {
                await DisplayAlert(propertyConfig.popupAlert, propertyConfig.popupMobilNumMsg, propertyConfig.popupOk);
            }
            else
            {
                await Navigation.PushAsync(new PinAuthPage(etopMsisdn));
            }  
        }
    }
}
