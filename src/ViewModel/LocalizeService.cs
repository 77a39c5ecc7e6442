using System.Globalization;
using System.Threading;

[assembly: Xamarin.Forms.Dependency(typeof(dorsario._1.ViewModel.LocalizeService))]
namespace dorsario._1.ViewModel
{
    /// <summary>
    /// Reads the system's language and applies a chosen one to the current thread.
    /// </summary>
    public class LocalizeService : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentUICulture;

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
