using System;
using System.IO;
using Android;
using Xamarin.Forms;
using Xunit;

namespace CALLERIA.Tests
{
    // Runs the app inside the test process to look at its pages.
    public class StartTests
    {
        [Fact]
        public void StartShowsTheLoginScreenInItsAndroidLook()
        {
            Directory.SetCurrentDirectory(Phone.NewFolder());
            Environment.SetEnvironmentVariable("HOME", Environment.CurrentDirectory);

            DeviceConsole.Run(DeviceConsole.Start);

            var page = Assert.IsType<MainPage>(DeviceConsole.Shown);
            Assert.Equal(Color.White, page.FindByName<Entry>("entryDomain").TextColor);
            Assert.True(page.FindByName<Image>("imageBack").IsVisible);
            Assert.Null(page.BackgroundImageSource);
        }
    }
}
