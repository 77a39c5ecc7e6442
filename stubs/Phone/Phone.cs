// Part of the stand-in for the phone (Android + Xamarin.Forms' Android platform): the phone that
// Main and the tests drive.
//
// API (namespace PhoneStandIn). Every call runs on the UI thread and returns once the app is idle
// (its async handlers have finished, or a two-button alert waits); after Phone.Timeout (60 s) it
// throws TimeoutException saying what is still busy.
//   static Phone Start(TextWriter log = null)  a fresh App (Forms is set up once per process); log
//                                               echoes alerts, opened URIs and crashes
//   string Screen()                             the page on screen as text, controls numbered [1], [2]..
//   void Type(string placeholderOrLabel, string text)   types into an entry, character by character
//   void Tap(string text)                       a button, tile, list row or toolbar item
//   void Choose(string pickerTitle, string itemText)
//   void Menu()                                 opens/closes the side menu (IsPresented) or SlideMenu
//   void Back()                                 the back key
//   void Answer(bool accept)                    answers the two-button alert that waits
//   void Input(string line)                     a typed line: `N text`, `N`, `N K`, menu, back, y, n
//   List<string> Alerts ("title: message"), string PendingAlert, List<string> OpenedUris,
//   List<string> Errors (crashes), Page CurrentPage, void Run(Action), T Run<T>(Func<T>), WaitIdle()
// Texts match exactly (ignoring case) first, then as a part; the first in screen order wins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    public sealed class Phone
    {
        public static TimeSpan Timeout = TimeSpan.FromSeconds(60);

        static readonly object setup = new object();
        static readonly object subscriber = new object();
        static readonly MethodInfo sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped",
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        static bool isSetUp;

        readonly TextWriter log;
        readonly Queue<AlertArguments> waiting = new Queue<AlertArguments>();
        readonly List<Control> controls = new List<Control>();
        List<Page> appeared = new List<Page>();

        Phone(TextWriter log)
        {
            this.log = log;
            Context = new PhoneContext(this);
        }

        /// <summary>The phone of the App started last.</summary>
        public static Phone Current { get; private set; }

        internal PhoneContext Context { get; }

        public List<string> Alerts { get; } = new List<string>();

        public string PendingAlert { get; private set; }

        public List<string> OpenedUris { get; } = new List<string>();

        public List<string> Errors { get; } = new List<string>();

        public Page CurrentPage => Run(() => PhoneStandIn.Screen.Chain().LastOrDefault());

        public static Phone Start(TextWriter log = null)
        {
            lock (setup)
            {
                if (!isSetUp)
                {
                    // What Forms.Init and the Android platform do.
                    Device.PlatformServices = new PlatformServices();
                    Device.Info = new PhoneDeviceInfo();
                    Device.SetIdiom(TargetIdiom.Phone);
                    DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                    MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, "Xamarin.SendAlert",
                        (page, alert) => Current.Context.Post(_ => Current.Alert(alert), null));
                    UiThread.Start();
                    isSetUp = true;
                }
            }
            var phone = new Phone(log);
            Current = phone;
            phone.Run(() => new dorsario._1.App());
            return phone;
        }

        public void WaitIdle() => UiThread.WaitIdle(Context, Timeout);

        public void Run(Action action) => Run<object>(() =>
        {
            action();
            return null;
        });

        public T Run<T>(Func<T> func)
        {
            T result = UiThread.Invoke(Context, func, Timeout);
            WaitIdle();
            return result;
        }

        public string Screen()
        {
            WaitIdle();
            return Run(() => PhoneStandIn.Screen.Render(controls));
        }

        public void Type(string placeholderOrLabel, string text) =>
            Run(() => Act(Find("entry", placeholderOrLabel, c => new[] { c.Text, c.Label }), text));

        public void Tap(string text) =>
            Run(() => Act(Find("button tile row toolbar", text, c => new[] { c.Text }), ""));

        public void Choose(string pickerTitle, string itemText) => Run(() =>
        {
            Control control = Find("picker", pickerTitle, c => new[] { c.Text });
            IList<string> items = ((Picker)control.Target).Items;
            int index = Match(items, itemText, item => new[] { item });
            if (index < 0)
                throw new ArgumentException("picker '" + control.Text + "' has no item '" + itemText + "': " + string.Join(", ", items));
            Act(control, (index + 1).ToString());
        });

        public void Menu() => Run(() =>
        {
            List<Page> chain = PhoneStandIn.Screen.Chain();
            Page page = chain.LastOrDefault();
            FlyoutPage flyout = chain.OfType<FlyoutPage>().LastOrDefault();
            if (PhoneStandIn.Screen.SlideMenu(page) != null)
            {
                var container = (IMenuContainerPage)page;
                if (container.SlideMenu.IsShown)
                    container.HideMenuAction?.Invoke();
                else
                    container.ShowMenuAction?.Invoke();
            }
            else if (flyout != null)
                flyout.IsPresented = !flyout.IsPresented;
            else
                throw new InvalidOperationException("this screen has no menu");
        });

        public void Back() => Run(() =>
        {
            List<Page> chain = PhoneStandIn.Screen.Chain();
            Page page = chain.LastOrDefault();
            FlyoutPage flyout = chain.OfType<FlyoutPage>().LastOrDefault();
            if (PhoneStandIn.Screen.SlideMenu(page)?.IsShown == true)
                ((IMenuContainerPage)page).HideMenuAction?.Invoke();
            else if (flyout != null && flyout.IsPresented)
                flyout.IsPresented = false;
            else if (chain.Count > 0 && !chain[0].SendBackButtonPressed())
                Say("** back: nothing to go back to (Android would close the app)");
        });

        public void Answer(bool accept) => Run(() =>
        {
            if (waiting.Count == 0)
                throw new InvalidOperationException("no alert waits for an answer");
            AlertArguments alert = waiting.Dequeue();
            ShowWaiting();
            alert.SetResult(accept);
        });

        /// <summary>One typed line, numbers as on the last screen printed.</summary>
        public void Input(string line)
        {
            line = line.Trim();
            if (PendingAlert != null)
            {
                if (line != "y" && line != "n")
                    throw new InvalidOperationException("an alert waits: answer y or n");
                Answer(line == "y");
            }
            else if (line == "menu")
                Menu();
            else if (line == "back")
                Back();
            else
            {
                string[] parts = line.Split(' ', 2);
                if (!int.TryParse(parts[0], out int number))
                    throw new ArgumentException("unknown input '" + line + "': use `N text`, `N`, `N K`, menu, back or quit");
                Run(() =>
                {
                    if (controls.Count == 0)
                        PhoneStandIn.Screen.Render(controls);
                    Control control = controls.FirstOrDefault(c => c.Number == number)
                        ?? throw new ArgumentException("no control [" + number + "] on the screen");
                    Act(control, parts.Length > 1 ? parts[1] : "");
                });
            }
        }

        /// <summary>Finds a control of the given kinds on the screen by one of its texts.</summary>
        Control Find(string kinds, string text, Func<Control, IEnumerable<string>> texts)
        {
            PhoneStandIn.Screen.Render(controls);
            List<Control> candidates = controls.Where(c => kinds.Split(' ').Contains(c.Kind)).ToList();
            int index = Match(candidates, text, texts);
            if (index < 0)
                throw new ArgumentException("no " + kinds.Replace(" ", " or ") + " '" + text + "' on the screen:\n" + PhoneStandIn.Screen.Render(controls));
            return candidates[index];
        }

        static int Match<T>(IList<T> items, string text, Func<T, IEnumerable<string>> texts)
        {
            text = text.Trim();
            for (int pass = 0; pass < 2; pass++)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    foreach (string candidate in texts(items[i]).Where(t => !string.IsNullOrEmpty(t)).Select(t => t.Trim()))
                    {
                        if (pass == 0 ? string.Equals(candidate, text, StringComparison.OrdinalIgnoreCase)
                            : candidate.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                            return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>Does what a touch on the control does (on the UI thread).</summary>
        static void Act(Control control, string argument)
        {
            switch (control.Target)
            {
                case InputView input:
                    // Typed one character at a time, so the entry's behaviours act on each change.
                    input.Text = "";
                    foreach (char c in argument)
                        input.Text = (input.Text ?? "") + c;
                    break;
                case Picker picker:
                    if (!int.TryParse(argument, out int item) || item < 1 || item > picker.Items.Count)
                        throw new ArgumentException("choose an item 1.." + picker.Items.Count + ": `" + control.Number + " K`");
                    picker.SelectedIndex = item - 1;
                    break;
                case Button button:
                    if (!button.IsEnabled)
                        throw new InvalidOperationException("button '" + button.Text + "' is disabled");
                    ((IButtonController)button).SendClicked();
                    break;
                case Cell cell:
                    ((IListViewController)control.List).NotifyRowTapped(control.Index, cell);
                    break;
                case ToolbarItem toolbarItem:
                    ((IMenuItemController)toolbarItem).Activate();
                    break;
                case View tile:
                    foreach (TapGestureRecognizer tap in tile.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    {
                        try
                        {
                            sendTapped.Invoke(tap, new object[] { tile });
                        }
                        catch (TargetInvocationException e)
                        {
                            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// After each work item: sends Appearing to the pages that came on screen and Disappearing
        /// to those that left, enables the platform for them (so their DisplayAlert is sent), and
        /// gives each IMenuContainerPage SlideOverKit's show/hide actions.
        /// </summary>
        internal void SyncPages()
        {
            for (int round = 0; round < 10; round++)
            {
                var now = new List<Page>();
                Visible(Application.Current?.MainPage, now);
                if (now.SequenceEqual(appeared))
                    return;
                List<Page> before = appeared;
                appeared = now;
                foreach (Page page in before.Where(p => !now.Contains(p)).Reverse())
                    ((IPageController)page).SendDisappearing();
                foreach (Page page in now.Where(p => !before.Contains(p)))
                {
                    Enable(page);
                    if (page is IMenuContainerPage container && container.ShowMenuAction == null)
                    {
                        container.ShowMenuAction = () => { if (container.SlideMenu != null) container.SlideMenu.IsShown = true; };
                        container.HideMenuAction = () => { if (container.SlideMenu != null) container.SlideMenu.IsShown = false; };
                    }
                    ((IPageController)page).SendAppearing();
                }
            }
        }

        /// <summary>The pages that are on screen: a flyout page's menu and detail both are.</summary>
        static void Visible(Page page, List<Page> into)
        {
            if (page == null)
                return;
            into.Add(page);
            if (page is NavigationPage navigation)
                Visible(navigation.CurrentPage, into);
            else if (page is FlyoutPage flyout)
            {
                Visible(flyout.Flyout, into);
                Visible(flyout.Detail, into);
            }
        }

        /// <summary>A page with a renderer: it and every page in its stacks (left on once set).</summary>
        static void Enable(Page page)
        {
            if (page == null)
                return;
            page.IsPlatformEnabled = true;
            if (page is NavigationPage navigation)
                foreach (Page inner in navigation.Pages)
                    inner.IsPlatformEnabled = true;
            else if (page is FlyoutPage flyout)
            {
                Enable(flyout.Flyout);
                Enable(flyout.Detail);
            }
        }

        void Alert(AlertArguments alert)
        {
            string text = alert.Title + ": " + alert.Message;
            Alerts.Add(text);
            Say("** " + text);
            if (alert.Accept == null || alert.Cancel == null)
            {
                alert.SetResult(false);
                return;
            }
            waiting.Enqueue(alert);
            if (waiting.Count == 1)
                ShowWaiting();
        }

        void ShowWaiting()
        {
            AlertArguments alert = waiting.Count > 0 ? waiting.Peek() : null;
            PendingAlert = alert == null ? null : alert.Title + ": " + alert.Message;
            Context.Waiting = alert != null;
            if (alert != null)
                Say("** [y] " + alert.Accept + " / [n] " + alert.Cancel);
        }

        internal void Opened(Uri uri)
        {
            OpenedUris.Add(uri.ToString());
            Say("** open " + uri);
        }

        internal void Crashed(Exception e)
        {
            Errors.Add(e.ToString());
            Say("** crash: " + e.GetType().Name + ": " + e.Message);
        }

        void Say(string line) => log?.WriteLine(line);
    }
}
