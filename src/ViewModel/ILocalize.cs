/*
 * Contract for reading the current CultureInfo and setting a new one.
 */
using System.Globalization;

namespace dorsario._1.ViewModel
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
		void SetLocale(CultureInfo ci);
    }
}
