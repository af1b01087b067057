/*
 * Registration page of the installer wizard that signs a user up with an e-mail address alone and
 * then fetches a license. A click validates the address, then runs registration and license
 * retrieval on background tasks. It goes to the login page when a trial already exists, to a
 * repeatable error page when the license call reports an error, or to the installation page
 * otherwise. The click handler, Prepare and the text-change handler share the tries counter, the
 * isErrorState flag and the enabled state of the controls, and each resets parts of them.
 */
using InstHostWpf.Services;
using SupportLib;
using System;
using System.Security.Authentication;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace InstHostWpf.Forms 
{
    /// <summary>
    /// Interaction logic for RegistrationPageDemo.xaml
    /// </summary>
    public partial class RegistrationPageDemo : Page, IPage
    {
        /// <summary>
        /// Wizard controller used for navigation and for exiting with an error; only the
        /// PageControl constructor sets it, so the parameterless constructor leaves it null.
        /// </summary>
        private PageControl control;

        private InstInterface.PageName id;

        public AuthorizationService authorizationService;

        /// <summary>
        /// Tracks whether the error icon and message are shown, so the reset paths re-lay out the
        /// page only when leaving that state.
        /// </summary>
        private bool isErrorState;

        /// <summary>
        /// Counts Next clicks since the last edit or Prepare; from the fourth click on,
        /// NextButtonClick does nothing.
        /// </summary>
        private int tries;

        public RegistrationPageDemo()
        {
            InitializeComponent();
            title.Text = "创建账号以继续安装";
            message.Text = "输入有效的电子邮件，您将自动完成账户注册";
            errorMessage.Text = "此电子邮件已具有与之关联的试用版授权";
            buttonText.Content = "继续";
            AccountLink.Inlines.Clear();
            AccountLink.Inlines.Add("У меня уже есть аккаунт CyneRex");
            tries = 0;
        }

        public RegistrationPageDemo(PageControl control) : this()
        {
            this.control = control;
            // If the service cannot be obtained the wizard exits with an error, but the page is
            // still built and its id and normal layout are set afterwards.
            try
            {
                InstInterface.Logger.Write("初始化验证服务");
                if (authorizationService == null)
                    authorizationService = AuthorizationService.GetInstance();
            }
            catch (Exception exc)
            {
                InstInterface.Logger.Write("授权服务初始化中的错误：", exc);
                control.ExitWithError();
            }
            id = InstInterface.PageName.RegistrationPage;
            ChangeState(false, null);
        }

        public void DoWork()
        {
        }

        public bool IsWorkNeeded()
        {
            return false;
        }

        private async void NextButtonClick(object sender, RoutedEventArgs e)
        {
            // Example: three clicks with the same address run three attempts, and a fourth is
            // ignored until an edit or Prepare sets tries back to 0.
            if (tries < 3)
            {
                tries++;
                ChangeState(false);
                // Disables input and swaps the caption for the loading indicator, so no second
                // click can start while the tasks run.
                Block(true);
                string emailText = emailTextBox.Text;
                bool flag = authorizationService.IsCorrectEmail(emailText);
                ErrCode error = ErrCode.None;
                if (flag)
                {
                    InstInterface.Logger.Write("注册尝试");
                    // Registration runs off the UI thread; the service's ErrorCode is copied into
                    // the captured local inside the task and read only after the await.
                    Task task = Task.Run(delegate
                    {
                        authorizationService.Registration(new InstGlobal.UserAuth.User
                        {
                            Login = emailText,
                            Password = ""
                        });
                        error = authorizationService.ErrorCode;
                    });
                    await task;
                    try
                    {
                        // An address that already has a trial skips license retrieval and opens
                        // the login page with the address passed as its parameter.
                        if (error == ErrCode.TrialExists)
                        {
                            control.NextPage(InstInterface.PageName.LoginPage, emailText);
                            return;
                        }
                        await Task.Run(() => authorizationService.GetLicense());
                        // Any code other than None leads to a repeatable error page whose text is
                        // that code's enum description.
                        if (authorizationService.ErrorCode != ErrCode.None)
                        {
                            control.ErrorPage(id, new ErrorPageInfo
                            {
                                IsManyMessages = false,
                                IsRepeatable = true,
                                Title = "获取授权信息出错",
                                Message = EnumSupport.GetEnumDescription(authorizationService.ErrorCode),
                            });
                            return;
                        }
                        // On success the controls stay blocked; Prepare re-enables them.
                        control.NextPage(InstInterface.PageName.InstallationPage, null);
                    }
                    catch (Exception ex)
                    {
                        InstInterface.Logger.Write("获取授权出错", ex);
                        control.ErrorPage(id, new ErrorPageInfo
                        {
                            IsRepeatable = true,
                            Message = "授权信息未获取",
                            Title = "获取授权信息出错"
                        });
                    }
                }
                else
                {
                    // An invalid address still uses up one of the three tries and re-enables the
                    // controls so the user can correct it.
                    ChangeState(true, "无效的邮箱地址");
                    Block(false);
                }
            }
        }

        private void AccountLink_Click(object sender, RoutedEventArgs e)
        {
            control.NextPage(InstInterface.PageName.LoginPage, null);
        }

        private void ChangeState(bool isErrorState, string message = null)
        {
            this.isErrorState = isErrorState;
            if (!isErrorState)
            {
                errorIcon.Visibility = Visibility.Hidden;
                errorMessage.Visibility = Visibility.Hidden;
                // The error layout below moves both the button (217 to 256) and the link (272 to
                // 311) down by 39 to make room for the error line.
                nextButton.Margin = new Thickness(180.0, 217.0, 180.0, 0.0);
                linkLabel.Margin = new Thickness(185.0, 272.0, 185.0, 0.0);
            }
            else
            {
                errorIcon.Visibility = Visibility.Visible;
                errorMessage.Visibility = Visibility.Visible;
                nextButton.Margin = new Thickness(180.0, 256.0, 180.0, 0.0);
                linkLabel.Margin = new Thickness(185.0, 311.0, 185.0, 0.0);
                // A null message falls back to the trial-already-linked text, which is also
                // logged.
                if (message != null)
                {
                    InstInterface.Logger.Write("注册出错" + message);
                    errorMessage.Text = message;
                }
                else
                {
                    InstInterface.Logger.Write("注册出错：该邮箱已关联测试版本");
                    errorMessage.Text = "该邮箱已关联测试版本";
                }
            }
        }

        private void Block(bool isBlocked)
        {
            nextButton.IsEnabled = !isBlocked;
            linkLabel.IsEnabled = !isBlocked;
            emailTextBox.IsEnabled = !isBlocked;
            if (isBlocked)
            {
                buttonText.Visibility = Visibility.Hidden;
                loading.Visibility = Visibility.Visible;
            }
            else
            {
                buttonText.Visibility = Visibility.Visible;
                loading.Visibility = Visibility.Hidden;
            }
        }

        public void Prepare(object param = null)
        {
            tries = 0;
            Block(false);
            if (isErrorState)
            {
                ChangeState(false);
            }
            emailTextBox.Text = "";
        }

        public void Pause()
        {
        }

        public void Continue()
        {
        }

        private void EmailTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit restores the three tries and hides a shown error.
            tries = 0;
            if (isErrorState)
            {
                ChangeState(false);
            }
        }
    }
}
