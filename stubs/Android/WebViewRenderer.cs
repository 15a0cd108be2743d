// Stand-in for Xamarin.Forms' Android web view renderer: it loads its element's Source into an
// Android.Webkit.WebView stand-in, sends Navigating and Navigated, and prints "web URL" for each
// page it finished (" failed" after it when the fetch failed).
using System;
using System.ComponentModel;
using Android.Content;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(Xamarin.Forms.Platform.Android.WebViewRenderer))]

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class WebViewRenderer : IRegisterable
    {
        readonly Context context;
        bool sourceFromRenderer;

        public WebViewRenderer(Context context)
        {
            this.context = context;
        }

        public WebView Element { get; private set; }
        public global::Android.Webkit.WebView Control { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
        }

        internal void SetElement(WebView element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= Element_PropertyChanged;
                oldElement.ReloadRequested -= Element_ReloadRequested;
            }
            Element = element;
            if (Control == null)
                Control = new global::Android.Webkit.WebView(context);
            OnElementChanged(new ElementChangedEventArgs<WebView>(oldElement, element));
            if (element == null)
                return;
            element.PropertyChanged += Element_PropertyChanged;
            element.ReloadRequested += Element_ReloadRequested;
            Load(WebNavigationEvent.NewPage);
        }

        void Element_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == WebView.SourceProperty.PropertyName && !sourceFromRenderer)
                Load(WebNavigationEvent.NewPage);
        }

        void Element_ReloadRequested(object sender, EventArgs e)
        {
            Load(WebNavigationEvent.Refresh);
        }

        async void Load(WebNavigationEvent navigationEvent)
        {
            var element = Element;
            // An HtmlWebViewSource gives a null url here, so the fetch fails, unlike Xamarin.Forms
            // on Android, which loads that HTML into the view.
            var url = (element.Source as UrlWebViewSource)?.Url;
            element.SendNavigating(new WebNavigatingEventArgs(navigationEvent, element.Source, url));
            var result = WebNavigationResult.Success;
            try
            {
                // Only the final address comes back; the page's scripts never run, unlike in an
                // Android WebView.
                url = await Control.LoadUrl(url);
            }
            catch (Exception)
            {
                result = WebNavigationResult.Failure;
            }
            sourceFromRenderer = true;
            element.SetValueFromRenderer(WebView.SourceProperty, new UrlWebViewSource { Url = url });
            sourceFromRenderer = false;
            Console.WriteLine("web " + url + (result == WebNavigationResult.Success ? "" : " failed"));
            element.SendNavigated(new WebNavigatedEventArgs(navigationEvent, element.Source, url, result));
        }
    }
}
