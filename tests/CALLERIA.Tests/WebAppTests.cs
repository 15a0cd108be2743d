/*
 * Signs in on a device process, then works the web app screen's toolbar and page script. The tests
 * check the "web" lines the view prints, the "browser" line for a link handed to the system
 * browser, and the token kept in the configuration database.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CALLERIA.Lib;
using SQLite;
using Xunit;
using static CALLERIA.Tests.Phone;

namespace CALLERIA.Tests
{
    // The web app screen after sign-in, against the stand-in server.
    public class WebAppTests
    {
        [Fact]
        public void HomeAndReloadEachLoadStartPage()
        {
            var output = Run(NewFolder(), SignIn.Append("tap toolItemHome").Append("tap toolItemReload").ToArray());

            // Three start-page loads are expected: one after sign-in, then one each for Home and
            // Reload.
            Assert.Equal(3, Regex.Matches(output, @"^web https://localhost:8443/calleria/\?start$", RegexOptions.Multiline).Count);
        }

        [Fact]
        public void PageBridgeOpensLinkInSystemBrowser()
        {
            var output = Run(NewFolder(), SignIn.Append("js jsBridge.invokeAction('../calleria/manual.html')").ToArray());

            Assert.Contains("browser https://localhost:8443/calleria/manual.html", output);
        }

        [Fact]
        public void CloseOnlyClosesSettingsAndLogoutClearsToken()
        {
            var folder = NewFolder();
            var closed = Last(Run(folder, SignIn.Append("tap toolItemConf").Append("tap toolItemClose").ToArray()));
            // The second run reuses the folder, so it starts signed in from the stored token.
            var loggedOut = Last(Run(folder, "tap toolItemConf", "tap buttonLogout"));

            Assert.StartsWith("screen ViewPage", closed);
            Assert.StartsWith("screen MainPage", loggedOut);
            using (var db = new SQLiteConnection(Path.Combine(folder, "CalleriaConfig.db3")))
                Assert.Equal("", db.Table<ConfigData>().Single().token);
            Assert.StartsWith("screen MainPage", Last(Run(folder)));
        }

        [Fact]
        public void WrongStoredTokenStaysOnServersRefusal()
        {
            var folder = NewFolder();
            using (var db = new SQLiteConnection(Path.Combine(folder, "CalleriaConfig.db3")))
            {
                db.CreateTable<ConfigData>();
                // The server never issued this token, so it refuses the login address that carries
                // it, and the start page is never reached.
                db.Insert(new ConfigData { domain = "localhost:8443", userId = "demo", token = "WRONG" });
            }

            var output = Run(folder);

            Assert.Contains("web https://localhost:8443/calleria/login.html?user_id=demo&token=WRONG&url=\n", output);
            Assert.DoesNotContain("calleria/?start", output);
        }
    }
}
