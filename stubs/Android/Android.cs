// Stand-in for the Android types that MainActivity, the web view renderer and Resource call.
// These machines have no Android; each type holds only the members the app's code uses.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // Android fixes up library resource ids here; the stand-in has none.
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : Content.Context
    {
        protected virtual void OnCreate(OS.Bundle savedInstanceState)
        {
        }

        // What Android does when it launches the activity.
        internal void Create()
        {
            OnCreate(null);
        }
    }
}

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute
    {
    }

    public class WebView : Java.Lang.Object
    {
        // One browser session: redirects are followed and cookies kept.
        readonly HttpClient client = new HttpClient();

        internal readonly Dictionary<string, Java.Lang.Object> Interfaces = new Dictionary<string, Java.Lang.Object>();

        public WebView(Content.Context context)
        {
        }

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName)
        {
            Interfaces[interfaceName] = obj;
        }

        public void RemoveJavascriptInterface(string interfaceName)
        {
            Interfaces.Remove(interfaceName);
        }

        // Fetches the page; the task gives the address it ended on. As on Android, the page comes
        // back later through the main loop, never inside the call that asked for it.
        public async Task<string> LoadUrl(string url)
        {
            await Task.Yield();
            using (var response = await client.GetAsync(url))
            {
                return response.RequestMessage.RequestUri.AbsoluteUri;
            }
        }
    }
}
