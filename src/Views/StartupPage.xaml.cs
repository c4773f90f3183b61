/*
 * On appearing, the page asks the user service for the latest published mobile version and
 * compares it with the installed app version. If the app is current, it replaces the main page
 * with the tab page; if not, it shows an update prompt. For a Mandatory update the prompt offers
 * Download or Retry, and both choices run the check again, so the user cannot move on while the
 * installed version is still older. An optional update offers Skip, which moves on.
 */
using System;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenveTec.Translate;
using RenveTec.Logic.Services;
using RenveTecCommon.Models;
using Plugin.LatestVersion;

namespace RenveTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartupPage : ContentPage
    {
        /// <summary>
        /// Supplies the translated prompt texts (Available, Download, Retry, Skip) from the Lang
        /// resources.
        /// </summary>
        readonly ResourceManager TranslateManager = new ResourceManager(typeof(Lang));

        public StartupPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            CheckVersion();
        }

        public async void CheckVersion()
        {
            UserService userService = new UserService();
            MobileLatestVersion mobileLastVersion = await userService.GetLastVersion();
            string currentVersion = Xamarin.Essentials.AppInfo.VersionString;
            // With no published version there is nothing to compare, so the app moves on without a
            // prompt.
            if (mobileLastVersion.LatestVersion == null)
            {
                Navigate();
                return;
            }

            // Compared part by part, a missing part counting as 0: "1.10" is newer than "1.9", and
            // "1.2" against "1.2.1" compares 1.2.0 with 1.2.1.
            Version latestVersion = Version.Parse(string.Join(".", (mobileLastVersion.LatestVersion + ".0.0.0").Split('.').Take(4)));
            Version appVersion = Version.Parse(string.Join(".", (currentVersion + ".0.0.0").Split('.').Take(4)));
            if (appVersion >= latestVersion)
            {
                Navigate();
            }

            if (appVersion < latestVersion)
            {
                string msgNewVersion = "v" + mobileLastVersion.LatestVersion + " " + TranslateManager.GetString("Available");
                string download = TranslateManager.GetString("Download");
                // Sets the cancel button label: Retry for a mandatory update, Skip otherwise.
                // DisplayAlert returns true only when Download is chosen.
                string retryOrSkip = mobileLastVersion.Mandatory ? TranslateManager.GetString("Retry") : TranslateManager.GetString("Skip");
                bool downloadChosen = await Application.Current.MainPage.DisplayAlert(msgNewVersion, "", download, retryOrSkip);
                if (downloadChosen)
                {
                    await CrossLatestVersion.Current.OpenAppInStore();
                    // After the store opens, the check runs again, so the prompt comes back if the
                    // installed version is still older.
                    CheckVersion();
                }
                else
                {
                    if (mobileLastVersion.Mandatory)
                    {
                        CheckVersion();
                    }
                    else
                    {
                        Navigate();
                    }
                }

            }
        }

        public void Navigate()
        {
            // Replacing MainPage discards the startup page, so back navigation cannot return to
            // it.
            Application.Current.MainPage = new MainTabPage();
        }


    }
}
