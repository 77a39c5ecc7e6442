/*
 * Builds an options screen in Xamarin.Forms and passes the caller's two identifiers to every page
 * it opens. When the current UI culture name is exactly "ar", the constructor hides the back
 * button and adds one toolbar item: a toggle for a right-side slide menu, or an arrow that opens a
 * dashboard. Tap handlers open the PIN and language pages.
 */
using dorsario._1.LocaleFiles;
using System;
using Xamarin.Forms;

namespace dorsario._1.View.Hamburger
{
    /// <summary>
    /// Plain data holder for a menu entry: title, icon source, page name and a target Type.
    /// </summary>
    public class MasterPageItem
    {
        public string Title { get; set; }
        public string IconSource { get; set; }
        public Type TargetType { get; set; }
        public string Pagename { get; set; }

    }

    public partial class OptionsPage : ContentPage,SlideOverKit.IMenuContainerPage
    {
        private string userMsisdn;
        private string catcode;
        /// <summary>
        /// The toggle command calls these with ?., so an unassigned action does nothing.
        /// </summary>
        public Action HideMenuAction { get; set; }
        public Action ShowMenuAction { get; set; }
        public SlideOverKit.SlideMenuView SlideMenu { get; set; }
        ViewModel.CommonUtils commonUtils = new ViewModel.CommonUtils();
        ViewModel.PropertyConfig propertyConfig = new ViewModel.PropertyConfig();
        public OptionsPage(string userMsisdn,string catcode,bool isLocatedSidemenu)
        {
            this.userMsisdn = userMsisdn;
            this.catcode = catcode;
            InitializeComponent();
            
            this.BindingContext = propertyConfig;
            // Equals is an exact match, so a culture such as "ar-SA" adds no toolbar item and
            // keeps the back button.
            string curCult = AppResources.Culture.Name;
            if (curCult.Equals("ar"))
            {
                NavigationPage.SetHasBackButton(this, false);
                if (isLocatedSidemenu)
                {
                    this.ToolbarItems.Add(new ToolbarItem
                    {
                        Text = propertyConfig.HamburgerName,
                        Icon = propertyConfig.HamburgerImage,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(() =>
                        {
                            // SlideMenu is assigned just after this item is added, so it is set
                            // before the command can run.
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
                    // Only this branch creates the slide menu, and it receives the same
                    // identifiers.
                    SlideMenu = new Slideover.RightSideMasterPage(userMsisdn,catcode);
                }
                else
                {
                    // Without a side menu, the arrow pushes a new dashboard onto the stack instead
                    // of going back.
                    this.ToolbarItems.Add(new ToolbarItem
                    {
                        Icon = propertyConfig.rightArrow,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(async () => await Navigation.PushAsync(new DashBoardPage(userMsisdn,catcode)))
                    });
                }
                
            }
            
        }

        /// <summary>
        /// This is an async void event handler, so exceptions from the awaited push are not
        /// returned to a caller.
        /// </summary>
        private async void OnChangePinClicked(object sender, EventArgs args)
        {
            await Navigation.PushAsync(new ChangePinPage(userMsisdn, catcode));
        }

        private async void OnChangeLangClicked(object sender, EventArgs args)
        {
            await Navigation.PushAsync(new ChangeLangPage(userMsisdn, catcode));
        }

    }
}
