using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using RenveTec.Logic;
using RenveTec.Logic.API;
using RenveTec.ViewModels.GlobalUser;
using RenveTec.Views;
using RenveTec.Views.Notifications;
using RenveTec.Views.Navigation;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenveTec.ViewModels
{
  public class LoginPageVM : BaseVM
  {
    #region Other Properties

    public ICommand ShowAlertCommand { get; set; }

    #endregion

    #region Commands

    public ICommand LoginCommand { get; }//Login

    #endregion

    #region Constructor

    public LoginPageVM()
    {
      LoginCommand = new Command(TryManualLogin);
      // Auto-login starts without being awaited, and IsLoading stays true until Success finishes.
      TryAutoLog();
    }

    #endregion

    #region Login Helper
    
    /// <summary>
    /// Try to log the user using refresh token
    /// </summary>
    private async void TryAutoLog()
    {
      IsLoading = true;
      // A null token counts as a failed auto-login.
      string accessToken = await App.GetAccessToken(false);
      await Success(accessToken != null);
    }

    private async void TryManualLogin()
    {
      TokenAPICaller tokenApiCaller = new TokenAPICaller();
      IsLoading = true;
      // With no stored access token, SSO is asked to go through login.
      bool isThroughLogin = await SecureStorage.GetAsync("access_token") == null;
      bool loginSuccess = await tokenApiCaller.LoginThroughSSO(isThroughLogin);

      if (loginSuccess)
      {
        await Success(true);
      } else
      {
        // Clears stored data and IsLoading before the alert is shown.
        await Success(false);//Make sure all login data are reset
        //FAiled to connect to the server

        string cantConnectError = TranslateManager.GetString("ConnectionFailed");
        if (ShowAlertCommand.CanExecute(cantConnectError))
          ShowAlertCommand.Execute(cantConnectError);
      }
    }

    /// <summary>
    /// Load the global user and open the startup page, or reset the login data
    /// </summary>
    /// <param name="isSuccess"></param>
    private async Task Success(bool isSuccess)
    {
      if (isSuccess)
      {
                // The popups are set before Load is awaited, and MainPage is replaced only after
                // Load completes.
                GlobalUserVM.Instance.SetPopup(new AreaNavigationPopup(), new NotificationsPopup(), new TreatmentQueuePopup());
        await GlobalUserVM.Instance.Load();

        Application.Current.MainPage = new StartupPage();
      }
      else   //Make sure all login data are reset
      {
        // RemoveAll also drops "access_token", so the next manual attempt goes through login.
        SecureStorage.RemoveAll();

        IsLoading = false;
      }
    }
    #endregion
  }
}
