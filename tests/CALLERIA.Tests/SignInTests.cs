/*
 * Drives the app through its domain, user ID and password steps, one device process per run, by
 * sending console commands and checking what it prints: the last screen, alerts, and the token
 * stored in the configuration database. Each run gets a new empty folder unless a test reuses one
 * to see what an earlier run kept.
 */
using System.IO;
using System.Linq;
using CALLERIA.Lib;
using SQLite;
using Xunit;
using static CALLERIA.Tests.Phone;

namespace CALLERIA.Tests
{
    // The sign-in steps against the stand-in server (run the tests through stubs/with-server).
    public class SignInTests
    {
        [Fact]
        public void DomainStepMovesOnToUserId()
        {
            // Last cuts the output at the final "screen " line, so only the screen after the last
            // command is checked.
            var screen = Last(Run(NewFolder(), ToUserId));

            Assert.Contains("entry entryUserId: ", screen);
            Assert.Contains("button buttonBack: ", screen);
            Assert.DoesNotContain("entryDomain", screen);
        }

        [Fact]
        public void UserIdStepMovesOnToPassword()
        {
            var screen = Last(Run(NewFolder(), ToPassword));

            Assert.Contains("entry entryPasswd: ", screen);
            Assert.DoesNotContain("entryUserId", screen);
        }

        [Fact]
        public void PasswordStepStoresTokenAndShowsWebApp()
        {
            var folder = NewFolder();

            Assert.StartsWith("screen ViewPage", Last(Run(folder, SignIn)));
            using (var db = new SQLiteConnection(Path.Combine(folder, "CalleriaConfig.db3")))
            {
                var stored = db.Table<ConfigData>().Single();
                Assert.Equal(("localhost:8443", "demo"), (stored.domain, stored.userId));
                // The server issues 16 random bytes in hex, which is 32 upper-case hex digits.
                Assert.Matches("^[0-9A-F]{32}$", stored.token);
            }
        }

        [Fact]
        public void StoredTokenSkipsLoginAtStart()
        {
            var folder = NewFolder();
            // The first run stores a token. The second run sends no commands, so it shows only the
            // screen the app opens at start.
            Run(folder, SignIn);

            Assert.StartsWith("screen ViewPage", Last(Run(folder)));
        }

        [Fact]
        public void EnterOnEmptyFieldAlertsAtEachStep()
        {
            // Tapping an entry sends its Completed, as pressing Enter does; each step is tried
            // empty first, so each step alerts once before the app moves on.
            var output = Run(NewFolder(), "tap entryDomain", "type entryDomain localhost:8443", "tap entryDomain",
                "tap entryUserId", "type entryUserId demo", "tap entryUserId", "tap entryPasswd");

            Assert.Contains("alert : ドメイン名を入力して下さい。", output);
            Assert.Contains("alert : ユーザーIDを入力して下さい。", output);
            Assert.Contains("alert : パスワードを入力して下さい。", output);
            Assert.Contains("entry entryPasswd: ", Last(output));
        }

        [Fact]
        public void NoServerOrUntrustedCertificateStaysOnDomainStep()
        {
            var noServer = Run(NewFolder(), "type entryDomain localhost:1", "tap buttonNext");
            // Passing false removes SSL_CERT_FILE from the child's environment, so the server's
            // certificate cannot be validated.
            var untrusted = Run(NewFolder(), false, ToUserId);

            Assert.Contains("alert DOMAIN: Connection refused", noServer);
            Assert.Contains("alert DOMAIN: The SSL connection could not be established", untrusted);
            // Only the prefix localhost: is checked, because the two runs typed different ports.
            Assert.Contains("entry entryDomain: localhost:", Last(noServer));
            Assert.Contains("entry entryDomain: localhost:", Last(untrusted));
        }

        [Fact]
        public void UnknownUserIdAlertsServerReply()
        {
            var output = Run(NewFolder(), ToUserId.Append("type entryUserId nobody").Append("tap buttonNext").ToArray());

            Assert.Contains("alert ユーザーID: このユーザーIDは登録されていません。", output);
            Assert.Contains("entry entryUserId: nobody", Last(output));
        }

        [Fact]
        public void WrongPasswordAlertsServerReply()
        {
            var output = Run(NewFolder(), ToPassword.Append("type entryPasswd wrong").Append("tap buttonNext").ToArray());

            Assert.Contains("alert パスワード: ユーザーIDまたはパスワードが違います。", output);
            Assert.Contains("entry entryPasswd: wrong", Last(output));
        }

        [Fact]
        public void PasswordWithFormCharactersSignsIn()
        {
            // The password holds &, +, = and %, which have meanings in form encoding; sign-in
            // succeeds only if they reach the server unchanged.
            var output = Run(NewFolder(), ToUserId.Concat(new[] { "type entryUserId tanaka", "tap buttonNext", "type entryPasswd a&b+c=d%e", "tap buttonNext" }).ToArray());

            Assert.StartsWith("screen ViewPage", Last(output));
        }

        [Fact]
        public void BackReturnsOneStepAtATime()
        {
            var output = Run(NewFolder(), ToPassword.Append("tap buttonBack").ToArray());
            // From the password step, one back shows the user ID step with its text kept; a second
            // back reaches the domain step, which has no back button.
            var domainStep = Last(Run(NewFolder(), ToPassword.Append("tap buttonBack").Append("tap buttonBack").ToArray()));

            Assert.Contains("entry entryUserId: demo", Last(output));
            Assert.Contains("button buttonBack: ", Last(output));
            Assert.Contains("entry entryDomain: localhost:8443", domainStep);
            Assert.DoesNotContain("buttonBack", domainStep);
        }
    }
}
