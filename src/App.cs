using dorsario._1.LocaleFiles;
using dorsario._1.ViewModel;
using Xamarin.Forms;

namespace dorsario._1
{
    /// <summary>
    /// The shared application: takes the device language for the resource tables, then opens the
    /// login page in a navigation stack.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            ILocalize localize = DependencyService.Get<ILocalize>();
            AppResources.Culture = localize.GetCurrentCultureInfo();
            localize.SetLocale(AppResources.Culture);
            MainPage = new NavigationPage(new MainPage());
        }
    }
}
