using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace CALLERIA
{
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Filled step by step with the keys "domain", "user_id", "password" and "token". Connect,
        /// CheckUser and Login index it directly, so each key must be set before the helper that
        /// reads it runs. The same instance is later assigned to App.UserInfo.
        /// </summary>
        Dictionary<string, string> userInfo;
        
        public MainPage()
        {
            InitializeComponent();
            userInfo = new Dictionary<string, string>();

            // Only the Android branch changes the entry text colour and swaps the page background
            // for imageBack; other platforms keep the XAML defaults.
            if (Device.RuntimePlatform == "Android")
            {
                entryDomain.TextColor = Color.White;
                entryUserId.TextColor = Color.White;
                entryPasswd.TextColor = Color.White;

                // 背景イメージをなくして、代わりの背景画像を表示する。
                BackgroundImageSource = null;
                imageBack.IsVisible = true;
                imageMain.Source = "logo200fix.png";
            }
            buttonNext.Clicked += ButtonNext_Clicked;
            buttonBack.Clicked += ButtonBack_Clicked;

            // Pressing the keyboard's return key in any entry runs the same handler as the Next
            // button. The handler ignores the sender and acts on whichever panel is visible, so
            // this is safe from any of the three entries.
            entryDomain.Completed += ButtonNext_Clicked;
            entryUserId.Completed += ButtonNext_Clicked;
            entryPasswd.Completed += ButtonNext_Clicked;

            entryDomain.Focused += EntryDomain_Focused;
        }

        /// <summary>
        /// Returns early when App.Navigated is set. Otherwise the saved config is loaded, and if it
        /// holds a usable token the login steps are skipped.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            Console.WriteLine("Main Page::OnAppearing()");

            // 一回だけ実行する。
            if (App.Navigated)
                return;

            // configファイルを読み込む。
            if(!LoadConfig())
            {
                // LoadConfig has already copied the exception text into App.Message, so the alert
                // shows that error.
                await DisplayAlert("", App.Message, "OK");
                return;
            }
            Console.WriteLine("Loaded config!!!");

            // トークンが保存されていれば、ログイン済みとして次の画面に進む。
            if(userInfo.ContainsKey("token") && userInfo["token"] != "")
            {
                // モーダル時にも上部に戻るボタンを表示させるためにNavigationPageを使う。
                App.UserInfo = userInfo;
                // When a config was found, userInfo holds domain, user_id and token but no
                // password at this point.
                NavigationPage modalPage = new NavigationPage(new ViewPage());
                modalPage.BarBackgroundColor = Color.LightGray;
                modalPage.BarTextColor = Color.Black;
                await Navigation.PushModalAsync(modalPage);
            }
        }

        /// <summary>
        /// Steps back one panel. From user ID it returns to domain, restores the centred layout and
        /// hides the back button. From password it returns to user ID. On the domain panel nothing
        /// happens.
        /// </summary>
        void ButtonBack_Clicked(object sender, EventArgs e)
        {
            if(panelUserId.IsVisible)
            {
                imageMain.VerticalOptions = LayoutOptions.CenterAndExpand;
                panelMain.VerticalOptions = LayoutOptions.Center;
                panelUserId.IsVisible = false;
                panelDomain.IsVisible = true;
                buttonBack.IsVisible = false;
                return;
            }

            if(panelPasswd.IsVisible)
            {
                panelPasswd.IsVisible = false;
                panelUserId.IsVisible = true;
                return;
            }
        }

        /// <summary>
        /// ユーザーの情報入力欄が選択されたら、画面をちょこっと動かして、キーボードが上がった時に入力欄が隠れないようにする。
        /// </summary>
        void EntryDomain_Focused(object sender, FocusEventArgs e)
        {
            // Uses the same layout as the domain-to-user-ID transition in ButtonNext_Clicked.
            imageMain.VerticalOptions = LayoutOptions.Center;
            panelMain.VerticalOptions = LayoutOptions.StartAndExpand;
        }

        // 次のボタンが押された時の処理
        // domain/user_id/パスワードの次へボタンが一緒なので、場合分けして処理する必要性あり。
        async void ButtonNext_Clicked(object sender, EventArgs e)
        {
            /// ドメイン入力画面が表示されていたら
            if (panelDomain.IsVisible)
            {
                // The trimmed text is written back into the entry, so the field and the stored
                // value match. For example, " abc " is stored as "abc".
                entryDomain.Text = (entryDomain.Text ?? "").Trim();
                ///    ''が入力されたらアラートを出す。
                if (entryDomain.Text == "")
                {
                    await DisplayAlert("", "ドメイン名を入力して下さい。", "OK");
                    return;
                }

                // globalのuserInfoに情報を挿入する。
                userInfo["domain"] = entryDomain.Text;

                // 入力されたドメインでコネクトできるか確かめる。
                indicator.IsRunning = true;
                // Connect runs on a worker thread so the spinner keeps animating. The await
                // resumes here, where the alert and panel changes are made.
                if (!await Task.Run(() => Connect()))
                {
                    await DisplayAlert("DOMAIN", App.Message, "OK");
                    indicator.IsRunning = false;
                    return;
                }

                // ユーザーID入力画面を表示する。
                imageMain.VerticalOptions = LayoutOptions.Center;
                panelMain.VerticalOptions = LayoutOptions.StartAndExpand;
                panelDomain.IsVisible = false;
                panelUserId.IsVisible = true;
                buttonBack.IsVisible = true;
                indicator.IsRunning = false;
                return;
            }


            //　ユーザーID入力画面だったら
            if (panelUserId.IsVisible)
            {
                entryUserId.Text = entryUserId.Text.Trim();
                // ''が入力されたらアラートを出す
                if (entryUserId.Text == "")
                {
                    await DisplayAlert("", "ユーザーIDを入力して下さい。", "OK");
                    return;
                }

                // globalのuserInfoに情報を挿入する。
                userInfo["user_id"] = entryUserId.Text;

                // user_idが登録済みかどうかチェックする。
                indicator.IsRunning = true;
                // CheckUser needs userInfo["domain"], which the domain step (or a loaded config)
                // has already set.
                if (!await Task.Run(() => CheckUser()))
                {
                    await DisplayAlert("ユーザーID", App.Message, "OK");
                    indicator.IsRunning = false;
                    return;
                }

                // パスワードの入力画面表示する
                panelUserId.IsVisible = false;
                panelPasswd.IsVisible = true;

                indicator.IsRunning = false;
                return;
            }

            //　パスワード入力画面だったら
            entryPasswd.Text = entryPasswd.Text.Trim();
            /// ''が入力されたらアラートを出す
            if (entryPasswd.Text == "")
            {
                await DisplayAlert("", "パスワードを入力して下さい。", "OK");
                return;
            }

            // globalのuserInfoに情報を挿入する。
            userInfo["password"] = entryPasswd.Text;

            // ログイン出来たら、ViewPageに飛ばす
            indicator.IsRunning = true;
            if(!await Task.Run(()=> Login()))
            {
                indicator.IsRunning = false;
                await DisplayAlert("パスワード", App.Message, "OK");
                return;
            }
            indicator.IsRunning = false;

            // Only the entry is cleared; the password stays in userInfo, which becomes
            // App.UserInfo on the next line.
            entryPasswd.Text = "";
            App.UserInfo = userInfo;

            // ログインできたので、NavigationPageに包んだViewPageをモーダルで表示する。
            NavigationPage modalPage = new NavigationPage(new ViewPage());
            modalPage.BarBackgroundColor = Color.LightGray;
            modalPage.BarTextColor = Color.Black;
            await Navigation.PushModalAsync(modalPage);
        }


        /// <summary>
        /// アプリ起動時すでになんらかの情報を持っているかどうか。
        /// </summary>
        bool LoadConfig()
        {
            try
            {
                // Returns true whether or not a saved config exists. It returns false only when
                // reading the config throws, and in that case the message goes to App.Message.
                CALLERIA.Lib.Config config = new CALLERIA.Lib.Config();
                CALLERIA.Lib.ConfigData info = config.select();

                if(info == null)
                {
                    Console.WriteLine("Config is null!");
                }
                else
                {
                    Console.WriteLine(info.domain);
                   
                    // The chained assignment stores the same value in both the entry and the
                    // dictionary, so the domain step starts prefilled.
                    entryDomain.Text = userInfo["domain"] = info.domain;
                    entryUserId .Text = userInfo["user_id"] = info.userId;
                    entryPasswd.Text = "";

                    // A token may be stored as an empty string. For that reason OnAppearing checks
                    // both that the key exists and that its value is non-empty.
                    userInfo["token"] = info.token;
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                App.Message = ex.Message;
                return false;
            }
        }

        // とうろくされているドメインか確かめる。
        bool Connect()
        {
            try
            {
                // Success requires the exact reply "connected". Any other reply is thrown as the
                // exception message, so the server's text reaches the alert. Errors raised by
                // Request itself are caught the same way.
                CALLERIA.Lib.Request request = new CALLERIA.Lib.Request(String.Format("https://{0}/calleria/request/", userInfo["domain"]));
                Dictionary<string, string> post = new Dictionary<string, string>();
                post["function"] = "connect";

                string reply = request.Post("login.html", post);
                if (reply != "connected") throw new Exception(reply);

                return true;
            }
            catch (Exception ex)
            {
                App.Message = ex.Message;
                return false;
            }
        }

        // とうろくされているユーザーID　かどうかをチェック
        bool CheckUser()
        {
            try
            {
                // Same pattern as Connect, but here success requires the exact reply "succeed".
                CALLERIA.Lib.Request request = new CALLERIA.Lib.Request(String.Format("https://{0}/calleria/request/", userInfo["domain"]));

                Dictionary<string, string> post = new Dictionary<string, string>();
                post["function"] = "checkUser";
                post["user_id"] = userInfo["user_id"];

                string reply = request.Post("login.html", post);

                if (reply != "succeed") throw new Exception(reply);

                return true;
            }
            catch (Exception ex)
            {
                App.Message = ex.Message;
                return false;
            }
        }

        // ログインを試す。
        bool Login()
        {
            try
            {
                // The password is sent together with user_id to the same login.html endpoint used
                // by the earlier steps.
                CALLERIA.Lib.Request request = new CALLERIA.Lib.Request(String.Format("https://{0}/calleria/request/", userInfo["domain"]));

                Dictionary<string, string> post = new Dictionary<string, string>();
                post["function"] = "login";
                post["user_id"] = userInfo["user_id"];
                post["password"] = userInfo["password"];

                // The reply is split on ':', so "token:abc123" gives ["token", "abc123"] and only
                // "abc123" is stored. Split always returns at least one element, so reply[0] is
                // always readable.
                string[] reply = request.Post("login.html", post).Split(new char[] { ':' });
                if (reply[0] != "token")
                    throw new Exception(String.Join(":", reply)); // error
                // A bare "token" reply passes the first check with only one element, so this guard
                // is needed before reply[1] is read.
                if (reply.Length < 2) throw new Exception("トークンが発行されませんでした。");

                // Only the second segment is kept. For example, the reply "token:ab:cd" splits
                // into three parts and stores "ab".
                userInfo["token"] = reply[1];
                // Saving after the token is set means the saved data carries the token that a
                // later launch's OnAppearing checks.
                CALLERIA.Lib.Config config = new CALLERIA.Lib.Config();
                config.save(userInfo);

                return true;
            }
            catch (Exception ex)
            {
                // As in the other helpers, the failure text is left in App.Message for the
                // caller's alert.
                App.Message = ex.Message;
                return false;
            }
        }
    }
}
