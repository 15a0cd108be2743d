/*
 * Modal settings page whose two handlers either close it or log out; logging out runs
 * Config.logout, sets App.ActionLogout and then pops the modal, and any exception is shown in an
 * alert.
 */
using System;
using CALLERIA.Lib;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace CALLERIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigPage : ContentPage
    {
        public ConfigPage()
        {
            InitializeComponent();
            buttonLogout.Clicked += ButtonLogout_Clicked;
            toolItemClose.Clicked += ToolItemClose_Clicked;
        }

        private async void ToolItemClose_Clicked(object sender, EventArgs e)
        {
            // Closing this way leaves App.ActionLogout as it was.
            await Navigation.PopModalAsync();
        }

        private async void ButtonLogout_Clicked(object sender, EventArgs e)
        {
            System.Console.WriteLine("buttonLogout Click");
            try
            {
                Config config = new Config();
                config.logout();
                //ログアウト情報を記録したのでフラグを立てる。
                App.ActionLogout = true;

                //画面を閉じる。
                await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                // If Config.logout throws, the flag stays unset and the page stays open.
                await DisplayAlert("", ex.Message, "OK");
            }
        }
    }
}
