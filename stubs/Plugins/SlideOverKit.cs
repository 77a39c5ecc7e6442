// Stand-in for the SlideOverKit package (not served by any registry): the members the app calls.
// The platform part (the renderer that slides the menu in) is the stand-in phone's: it sets
// ShowMenuAction and HideMenuAction of an IMenuContainerPage, as SlideOverKit's renderer does.
using System;
using Xamarin.Forms;

namespace SlideOverKit
{
    public enum MenuOrientation
    {
        LeftToRight,
        RightToLeft,
        TopToBottom,
        BottomToTop
    }

    public interface IMenuContainerPage
    {
        Action HideMenuAction { get; set; }
        Action ShowMenuAction { get; set; }
        SlideMenuView SlideMenu { get; set; }
    }

    /// <summary>A view that slides over its page; IsShown says whether it is on screen.</summary>
    public class SlideMenuView : ContentView
    {
        public bool IsFullScreen { get; set; }
        public MenuOrientation MenuOrientations { get; set; }
        public Color BackgroundViewColor { get; set; }
        public bool IsShown { get; set; }
    }

    public class MenuContainerPage : ContentPage, IMenuContainerPage
    {
        public Action HideMenuAction { get; set; }
        public Action ShowMenuAction { get; set; }
        public SlideMenuView SlideMenu { get; set; }

        public void ShowMenu() => ShowMenuAction?.Invoke();

        public void HideMenu() => HideMenuAction?.Invoke();
    }
}
