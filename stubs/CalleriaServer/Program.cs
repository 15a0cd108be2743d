// Stand-in for the CALLERIA server: the app's sign-in requests and the web app pages the web view
// opens. Accounts (user ID and password a line) come from accounts.txt; the tokens it hands out
// are kept in tokens.txt, both in the folder it runs in.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;

var app = WebApplication.Create(args);
var accounts = File.ReadAllLines("accounts.txt").Select(line => line.Split(' ', 2)).ToDictionary(account => account[0], account => account[1]);
var sessions = new ConcurrentDictionary<string, string>();
var tokens = new object();

static string NewKey() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16));

static IResult Page(string body, int status = 200) =>
    Results.Content("<!DOCTYPE html><html><body>" + body + "</body></html>", "text/html; charset=utf-8", null, status);

app.MapPost("/calleria/request/login.html", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var userId = form["user_id"].ToString();
    switch (form["function"].ToString())
    {
        case "connect":
            return "connected";
        case "checkUser":
            return accounts.ContainsKey(userId) ? "succeed" : "このユーザーIDは登録されていません。";
        case "login":
            if (!accounts.TryGetValue(userId, out var password) || password != form["password"])
                return "ユーザーIDまたはパスワードが違います。";
            var token = NewKey();
            lock (tokens)
                File.AppendAllText("tokens.txt", userId + " " + token + "\n");
            return "token:" + token;
        default:
            return "不明な要求です。";
    }
});

// Signs the web view in with a token from the app, then goes on to url or the start page.
app.MapGet("/calleria/login.html", (HttpContext context) =>
{
    var query = context.Request.Query;
    bool known;
    lock (tokens)
        known = File.Exists("tokens.txt") && File.ReadLines("tokens.txt").Contains(query["user_id"] + " " + query["token"]);
    if (!known)
        return Page("トークンが正しくありません。もう一度ログインして下さい。", 403);
    var session = NewKey();
    sessions[session] = query["user_id"];
    context.Response.Cookies.Append("session", session);
    return Results.Redirect(string.IsNullOrEmpty(query["url"]) ? "/calleria/?start" : query["url"].ToString());
});

app.MapGet("/calleria/", (HttpRequest request) =>
    sessions.TryGetValue(request.Cookies["session"] ?? "", out var userId)
        ? Page(WebUtility.HtmlEncode(userId) + " でログインしています。<a href=\"javascript:jsBridge.invokeAction('../calleria/manual.html')\">マニュアル</a>")
        : Page("ログインしていません。", 403));

app.Run();
