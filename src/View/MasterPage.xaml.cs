/*
 * Side-menu page that binds itself to a fresh PropertyConfig and fills its list with the menu
 * entries CommonUtils returns for the given category code.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using dorsario._1.ViewModel;

namespace dorsario._1.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : ContentPage
    {
        CommonUtils commonUtils = new CommonUtils();
        PropertyConfig propertyConfig = new PropertyConfig();

        public ListView ListView { get { return listView; } }
        public string catcode;

        public MasterPage(string catcode)
        {
            this.Icon = "Options_SideMenu.png";
            Title = "Personal Organiser";
            // Must run before the listView field is touched, since the XAML creates it here.
            InitializeComponent();

            this.catcode = catcode;
            BindingContext = propertyConfig;
            // The menu is loaded once at construction, so changing catcode later does not refresh
            // it.
            listView.ItemsSource = commonUtils.getSideMenuList(catcode);
        }
    }
}
