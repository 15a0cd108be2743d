/*
 * Sets process-wide HTTP and TLS rules on ServicePointManager, then shows the first page, and
 * holds static properties that any code can read or set as shared app state.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace CALLERIA
{
    public partial class App : Application
    {
        public static string Message { get; set; }
        public static bool Navigated { get; set; }
        public static string NavigatedUrl { get; set; }
        public static bool ActionLogout { get; set; }
        public static Dictionary<string, string> UserInfo { get; set; }

        public App()
        {
            InitializeComponent();
            // The certificate is accepted only when no policy errors were reported.
            ServicePointManager.ServerCertificateValidationCallback += delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };
            // Assigning rather than combining flags limits connections to TLS 1.2 alone.
            ServicePointManager.SecurityProtocol =
            SecurityProtocolType.Tls12;
            // Request bodies are sent without first waiting for a 100-Continue reply.
            ServicePointManager.Expect100Continue = false;
            // Allows up to 100 concurrent connections per host.
            ServicePointManager.DefaultConnectionLimit = 100;
            // Created after the network settings, so requests made by the page already use them.
            MainPage = new MainPage();
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
