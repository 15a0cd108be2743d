/*
 * Page that hosts the main web view. The constructor wires up toolbar and web view events and
 * registers a callback that opens URLs in the system browser. When the page appears, a pending
 * logout flag closes this modal page. Otherwise, if nothing has been navigated yet or the view
 * shows one fixed URL, the page loads the server's login page with the user id, token and last URL
 * from App.UserInfo. Navigated stores the current URL, encoded, so later logins return there.
 */
using System;
using System.Resources;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CALLERIA.Lib;

namespace CALLERIA
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ViewPage : ContentPage
	{
        public ViewPage()
		{
			InitializeComponent();

            toolItemConf.Clicked += ToolItemConf_Clicked;
            toolItemReload.Clicked += ToolItemReload_Clicked;
            toolItemHome.Clicked += ToolItemHome_Clicked;
            mainView.Navigating += MainView_Navigating;
            mainView.Navigated += MainView_Navigated;
            mainView.ReloadRequested += MainView_ReloadRequested;
			
            mainView.RegisterAction((data) => {
                OpenUrl(data);
            });

		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			System.Console.WriteLine("ViewPage::OnAppearing()");

            // The flags are reset before popping so the next time this page appears it starts with
            // a fresh login.
            if(App.ActionLogout) {
                App.ActionLogout = false;
                App.Navigated = false;
                App.NavigatedUrl = "";
                Navigation.PopModalAsync();
			    return;
            }

			//ウェブ上でログアウトされた場合、ブラウザ戻るされた場合
			if (!App.Navigated || ((mainView.Source as UrlWebViewSource).Url == "https://webapp.example/resource5/"))
			{
				// String.Format has no placeholders here, because the URL is already concatenated.
				// NavigatedUrl is stored already encoded, so it fits directly as the url= query
				// value.
				mainView.Source = String.Format("https://" + App.UserInfo["domain"] + "/calleria/login.html?user_id=" + App.UserInfo["user_id"] + "&token=" + App.UserInfo["token"] + "&url=" + App.NavigatedUrl);
			}
			
		}




        /**
		 * OpenURL
		 */
        private void OpenUrl(string url) {
            //相対パスの場合、ドメインをつける
            if(url.IndexOf("../") > -1) {
                url = new Uri(new Uri("https://" + App.UserInfo["domain"] + "/"), url).AbsoluteUri;
            }
            System.Console.WriteLine("OpenURL:" + url);
            Browser.OpenAsync(url);
        }




		private async void ToolItemConf_Clicked(object sender, EventArgs e)
		{
			System.Console.WriteLine("toolConf Click");


			// The config page is wrapped in a NavigationPage so the modal page gets a title bar.
			var navPage = new NavigationPage(new ConfigPage());
			navPage.BarBackgroundColor = Color.LightGray;
			navPage.BarTextColor = Color.Black;
			await Navigation.PushModalAsync(navPage);


		}


		private void ToolItemReload_Clicked(object sender, EventArgs e)
		{
			System.Console.WriteLine("reload Click");
			// With no source loaded yet, a reload falls back to the same login URL that
			// OnAppearing builds.
			if (mainView.Source != null)
			{
				mainView.Reload();
			}else{
				mainView.Source = String.Format("https://" + App.UserInfo["domain"] + "/calleria/login.html?user_id=" + App.UserInfo["user_id"] + "&token=" + App.UserInfo["token"] + "&url=" + App.NavigatedUrl);
			}

		}

		private void MainView_ReloadRequested(object sender, EventArgs e)
		{
			System.Console.WriteLine("reload request");
		}


        //ホームボタン
		private void ToolItemHome_Clicked(object sender, EventArgs e)
		{
			mainView.Source = String.Format("https://" + App.UserInfo["domain"] + "/calleria/?start");
		}


		private void MainView_Navigating(object sender, WebNavigatingEventArgs e)
		{
			if (mainView.Source != null)
			{
				System.Console.WriteLine("Navigating " + (mainView.Source as UrlWebViewSource).Url);
			}


		}

		private void MainView_Navigated(object sender, WebNavigatedEventArgs e)
		{
			if (mainView.Source != null)
			{
				System.Console.WriteLine("Navigated　" + (mainView.Source as UrlWebViewSource).Url);
			}
			App.Navigated = true;
			// The URL is encoded here so OnAppearing and reload can append it as the url=
			// parameter.
			App.NavigatedUrl = System.Web.HttpUtility.UrlEncode((mainView.Source as UrlWebViewSource).Url);
			System.Console.WriteLine("ViewPage::Navigated");
		}



	}
	
}
