/*
 * The application: runs the toolkit's initialisation once and shows the main page inside a
 * navigation page. Downloaded videos are kept under the app's data folder.
 */
using System;
using System.IO;
using Xamarin.CommunityToolkit.Initializer;
using Xamarin.Forms;

namespace XamarinFormsApp
{
    public class App : Application
    {
        private static bool initialized;

        public static string DownloadDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Download");

        public App()
        {
            if (!initialized)
            {
                new XCTInitCaller().CallInit();
                initialized = true;
            }

            MainPage = new NavigationPage(new MainPage());
        }
    }
}
