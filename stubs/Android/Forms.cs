// Stand-in for Xamarin.Forms' Android platform: Forms.Init, ExportRenderer and FormsAppCompatActivity,
// which shows the app's pages on the device console, pushes and pops modal pages, sends
// Appearing/Disappearing, prints alerts and makes the web views' renderers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        // Only what the app's pages ask of the platform; the rest is not on this device.
        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !Android.DeviceConsole.IsMainThread;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// The theme is fixed at Light here, whereas Xamarin.Forms on Android reads it from the
            /// device's night-mode setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public void BeginInvokeOnMainThread(Action action) => Android.DeviceConsole.Post(action);
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            /// <summary>
            /// Every named size is 14 here, whereas Xamarin.Forms on Android gives each NamedSize
            /// its own size.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
            public Ticker CreateTicker() => throw new NotSupportedException();
            public string GetHash(string input) => throw new NotSupportedException();
            public string GetMD5Hash(string input) => throw new NotSupportedException();
            public Task<System.IO.Stream> GetStreamAsync(Uri uri, System.Threading.CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();
            /// <summary>
            /// Timers throw here, whereas Xamarin.Forms on Android runs the callback at each
            /// interval until it returns false.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
            public void QuitApplication() => throw new NotSupportedException();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        internal static Navigator Platform { get; private set; }

        protected void LoadApplication(Application application)
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine("alert " + alert.Title + ": " + alert.Message);
                // The alert is printed and answered at once, as if its accept button were tapped,
                // whereas Xamarin.Forms on Android shows a dialog and returns the user's choice.
                alert.SetResult(alert.Accept != null);
            });
            Platform = new Navigator(this, application.MainPage);
        }
    }

    // The platform's modal navigation, set as Inner of the main page and of each modal page.
    class Navigator : NavigationProxy
    {
        readonly Context context;
        readonly Page root;
        readonly Dictionary<Page, List<WebViewRenderer>> renderers = new Dictionary<Page, List<WebViewRenderer>>();

        internal Navigator(Context context, Page root)
        {
            this.context = context;
            this.root = root;
            Show(root);
        }

        internal Page Shown => ModalStack.LastOrDefault() ?? root;

        internal IEnumerable<WebViewRenderer> ShownRenderers => renderers.TryGetValue(Shown, out var list) ? list : Enumerable.Empty<WebViewRenderer>();

        static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

        void Show(Page page)
        {
            ((NavigationProxy)page.Navigation).Inner = this;
            foreach (var shown in Descendants(page).OfType<Page>())
                shown.IsPlatformEnabled = true;
            page.SendAppearing();
            // Its OnAppearing may have popped it again.
            if (page == Shown && !renderers.ContainsKey(page))
                renderers[page] = Descendants(page).OfType<WebView>().Select(view =>
                {
                    var renderer = Registrar.Registered.GetHandlerForObject<WebViewRenderer>(view, context);
                    renderer.SetElement(view);
                    return renderer;
                }).ToList();
        }

        protected override Task OnPushModal(Page modal, bool animated)
        {
            Shown.SendDisappearing();
            base.OnPushModal(modal, animated);
            Show(modal);
            return Task.CompletedTask;
        }

        protected override async Task<Page> OnPopModal(bool animated)
        {
            var modal = await base.OnPopModal(animated);
            modal.SendDisappearing();
            foreach (var renderer in renderers[modal])
                renderer.SetElement(null);
            renderers.Remove(modal);
            Show(Shown);
            return modal;
        }
    }
}
