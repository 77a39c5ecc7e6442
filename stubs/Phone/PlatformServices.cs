// Part of the stand-in for the phone (Android + Xamarin.Forms' Android platform): what
// Forms.Init and the Android platform give Xamarin.Forms (platform services, device info,
// system resources, the animation ticker).
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    sealed class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !UiThread.IsCurrent;

        /// <summary>
        /// The theme is fixed to light here, unlike Android, which reports the system's current
        /// theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Phone.Current.Context.Post(_ => action(), null);

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies() => new[]
        {
            typeof(dorsario._1.App).Assembly, typeof(Page).Assembly, typeof(SlideOverKit.SlideMenuView).Assembly
        };

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        // Android's sizes (sp) for the named font sizes.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 18;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                default: return 16;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            new HttpClient().GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// Isolated storage always throws here, unlike Android, which gives the app its own store.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() =>
            throw new NotSupportedException("the stand-in phone has no isolated storage");

        public void OpenUriAction(Uri uri) => Phone.Current.Opened(uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            // The callback keeps the timer referenced (so alive) until it returns false.
            PhoneContext context = Phone.Current.Context;
            Timer timer = null;
            bool stopped = false;
            timer = new Timer(_ => context.Post(__ =>
            {
                if (!stopped && !callback())
                {
                    stopped = true;
                    timer.Dispose();
                }
            }, null));
            timer.Change(interval, interval);
        }

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>
        /// Every view measures as 100 by 40 whatever its content or constraints, unlike Android,
        /// which measures the native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(100, 40));
    }

    /// <summary>A portrait phone of 360 x 640 dp.</summary>
    sealed class PhoneDeviceInfo : DeviceInfo
    {
        public PhoneDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, unlike Android, which fills in the device text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Drives Forms animations from a 16 ms timer on the UI thread.</summary>
    sealed class PhoneTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer()
        {
            timer = new Timer(_ => Phone.Current.Context.Post(__ => SendSignals(), null), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
