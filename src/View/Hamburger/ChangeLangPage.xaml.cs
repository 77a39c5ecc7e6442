/*
 * Lets the user switch the app between Spanish and English. Only when the current culture is "es"
 * does the constructor hide the back button, add a toolbar item that toggles the slide menu, and
 * create that menu. The handler flips the culture and replaces the main page, so the new page is
 * built under the new culture.
 */
using dorsario._1.LocaleFiles;
using dorsario._1.Slideover;
using dorsario._1.ViewModel;
using SlideOverKit;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dorsario._1.View.Hamburger
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChangeLangPage : ContentPage, IMenuContainerPage
	{
		public Action HideMenuAction { get; set; }
		public Action ShowMenuAction { get; set; }
		public SlideMenuView SlideMenu { get; set; }

		string usermsisdn;
		string catcode;

		private PropertyConfig propertyConfig = new PropertyConfig();

		public ChangeLangPage(string usermsisdn, string catcode)
		{
			InitializeComponent();

			this.usermsisdn = usermsisdn;
			this.catcode = catcode;

			var culture = AppResources.Culture.Name;

			if (culture.Equals("es"))
			{
				NavigationPage.SetHasBackButton(this, false);
				Locale.Text = "Inglés";
				var toolbarItem = new ToolbarItem
				{
					Text = propertyConfig.HamburgerName,
					Icon = propertyConfig.HamburgerImage,
					Command = new Command(() =>
					{
						// SlideMenu is assigned below, after this command is built; it is read
						// only when the item is tapped.
						if (SlideMenu.IsShown)
						{
							HideMenuAction?.Invoke();
						}
						else
						{
							ShowMenuAction?.Invoke();
						}
					})

				};
				toolbarItem.Order = ToolbarItemOrder.Secondary;


				ToolbarItems.Add(toolbarItem);
				SlideMenu = new RightSideMasterPage(usermsisdn, catcode);
			}
			else
			{
				Locale.Text = "Español";
			}

			BindingContext = propertyConfig;
		}
		/// <summary>
		/// The label text set here is briefly visible at most, since MainPage is then replaced.
		/// </summary>
		void onChangeLocale(object sender, EventArgs args)
		{
			var culture = AppResources.Culture.Name;
			if (culture.Equals("es"))
			{
				AppResources.Culture = new System.Globalization.CultureInfo("en-US");
				Locale.Text = "Español";
				Application.Current.MainPage = new HamburgerMenu(usermsisdn, catcode, true);
			}
			else
			{
				AppResources.Culture = new System.Globalization.CultureInfo("es");
				Locale.Text = "Inglés";
				// A new page is built so its constructor sees "es" and adds the menu.
				Application.Current.MainPage = new NavigationPage(new ChangeLangPage(usermsisdn, catcode));
				NavigationPage.SetHasBackButton(this, false);
			}
		}
	}
}
