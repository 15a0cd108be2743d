/*
 * Runs the app's start inside the test process on the device loop, then inspects the page shown
 * and what App recorded about navigation. Each test first makes a new temporary folder both the
 * working directory and HOME, so no configuration from an earlier test is found and the app starts
 * at sign-in.
 */
using System;
using System.IO;
using Android;
using Xamarin.Forms;
using Xunit;

namespace CALLERIA.Tests
{
    // Runs the app inside the test process to look at its pages and what it keeps.
    public class PageTests
    {
        public PageTests()
        {
            Directory.SetCurrentDirectory(Phone.NewFolder());
            Environment.SetEnvironmentVariable("HOME", Environment.CurrentDirectory);
        }

        [Fact]
        public void StartShowsTheLoginScreenInItsAndroidLook()
        {
            DeviceConsole.Run(DeviceConsole.Start);

            var page = Assert.IsType<MainPage>(DeviceConsole.Shown);
            Assert.Equal(Color.White, page.FindByName<Entry>("entryDomain").TextColor);
            Assert.True(page.FindByName<Image>("imageBack").IsVisible);
            Assert.Null(page.BackgroundImageSource);
        }

        [Fact]
        public void WebAppScreenLandsOnStartPageAndKeepsItsAddress()
        {
            DeviceConsole.Run(DeviceConsole.Start);
            foreach (var command in Phone.SignIn)
                DeviceConsole.Run(() => DeviceConsole.Command(command));

            Assert.IsType<ViewPage>(DeviceConsole.Shown);
            Assert.True(App.Navigated);
            Assert.Equal("https%3a%2f%2flocalhost%3a8443%2fcalleria%2f%3fstart", App.NavigatedUrl);
        }
    }
}
