/*
 * Builds a page whose content is two vertically centred buttons that open and close its slide-over
 * menu, and attaches a RightSideMasterPage as that menu, constructed with "1" as the msisdn and an
 * empty string as the catcode.
 */
using Xamarin.Forms;
using SlideOverKit;

namespace dorsario._1.Slideover
{
    public class RightSideDetailPage : MenuContainerPage
    {
        // This is the Container Page for the Detail View
        public RightSideDetailPage()
        {
            // Code for the container page
            StackLayout stacklayout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Center,
                Spacing = 10
            };

            Button btnShowMenu = new Button()
            {
                Text = "Show Menu",
                Command = new Command(() => {
                    // ShowMenu and HideMenu act on the SlideMenu assigned at the end of the
                    // constructor; the buttons can only be pressed once the constructor has
                    // finished.
                    ShowMenu();
                })
            };


            Button btnHideMenu = new Button()
            {
                Text = "Hide Menu",
                Command = new Command(() => {
                    HideMenu();
                })
            };

            stacklayout.Children.Add(btnShowMenu);
            stacklayout.Children.Add(btnHideMenu);

            Content = stacklayout;

            // Code for the Side Menu View
            SlideMenu = new RightSideMasterPage("1","");
        }
    }
}
