// Stand-in for Xamarin.Essentials on Android: the device's system browser, which here prints
// the address it is asked to open as "browser URL".
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine("browser " + uri);
            return Task.CompletedTask;
        }
    }
}
