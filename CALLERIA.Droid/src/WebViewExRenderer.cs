/*
 * Gives each WebViewEx on Android a Java object registered for page script under the name
 * jsBridge, and its invokeAction call goes on to the element's InvokeAction. Whenever
 * Xamarin.Forms swaps the element this renderer draws, the registration moves from the old element
 * to the new one.
 */
using Android.Content;
using Android.Webkit;
using Java.Interop;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using CALLERIA.Droid;
using CALLERIA.Lib;

[assembly: ExportRenderer(typeof(WebViewEx), typeof(WebViewExRenderer))]
namespace CALLERIA.Droid
{
    /// <summary>
    /// WebViewExのページのスクリプトから jsBridge.invokeAction('URL') を受けて、WebViewEx.InvokeActionに渡す。
    /// </summary>
    public class WebViewExRenderer : WebViewRenderer
    {
        public WebViewExRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            // Removing the interface first means script in the view can no longer reach the
            // element that is leaving; that element also gets its Cleanup call.
            if (e.OldElement != null)
            {
                Control.RemoveJavascriptInterface("jsBridge");
                ((WebViewEx)e.OldElement).Cleanup();
            }

            if (e.NewElement != null)
            {
                Control.AddJavascriptInterface(new JsBridge((WebViewEx)e.NewElement), "jsBridge");
            }
        }
    }

    public class JsBridge : Java.Lang.Object
    {
        readonly WebViewEx webView;

        public JsBridge(WebViewEx webView)
        {
            this.webView = webView;
        }

        /// <summary>
        /// Android lets script call only methods marked JavascriptInterface, and Export gives the
        /// Java name invokeAction.
        /// </summary>
        [JavascriptInterface]
        [Export("invokeAction")]
        public void InvokeAction(string data)
        {
            webView.InvokeAction(data);
        }
    }
}
