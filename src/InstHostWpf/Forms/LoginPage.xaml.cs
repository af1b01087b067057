/*
 * Signs the user in through the authorization service, then routes by the license result. A
 * product license leads to installation, other listed accessibilities lead to the license page,
 * and a failure leads to an error page. Credentials come from silent-mode input or from saved
 * registry data; in the registry case the password box holds a stored hash, and dirtyFlag makes
 * the next sign-in reuse that saved user object. Up to three attempts are allowed between edits,
 * and any edit resets the counter and clears the error display. In silent mode, DoWork presses the
 * button unless an error is showing.
 */
using InstGlobal.UserAuth;
using InstHostWpf.Services;
using InstInterface;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using SupportLib;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Логика взаимодействия для LoginPage.xaml
    /// </summary>
    public partial class LoginPage : System.Windows.Controls.Page, IPage
    {
        private PageName id;
        public AuthorizationService authorizationService;
        private bool isErrorState;
        private PageControl control;
        private IProductInstallInstruction product;
        /// <summary>
        /// True while the fields show saved registry credentials. Button1_Click then authorizes the
        /// saved user instead of building one from the fields, and focusing the email box clears
        /// both fields.
        /// </summary>
        private bool dirtyFlag;
        private User user;
        /// <summary>
        /// Counts clicks since the last edit or Prepare. At three, further clicks do nothing until
        /// the text changes.
        /// </summary>
        private int tries;

        public bool IsWorkNeeded()
        {
            return SilentInstallerService.IsSilentMode;
        }

        public LoginPage()
        {
            InitializeComponent();
            title.Text = "到Cynerex验证";
            email.Text = "E-mail:";
            password.Text = "密码：";
            errorMessage.Text = "无效的邮箱和密码组合";
            buttonText.Content = "登录并继续";
            RemindLink.Inlines.Clear();
            RemindLink.Inlines.Add("密码提示");
            dirtyFlag = false;
            tries = 0;
        }

        /// <summary>
        /// A failure to set up authorization ends the installer; the page starts out of the error
        /// state.
        /// </summary>
        public LoginPage(PageControl control) : this()
        {
            this.control = control;
            try
            {
                Logger.Write("初始化验证服务");
                if (authorizationService == null)
                {
                    authorizationService = AuthorizationService.GetInstance();
                }
                product = InstructionLoader.GetInstance().product;
                authorizationService.CurrentProduct = product;

            }
            catch (System.Exception e)
            {
                Logger.Write("授权服务初始化中的错误：", e);
                control.ExitWithError();
            }

            id = PageName.LoginPage;
            ChangeState(false);
        }

        public void DoWork()
        {
            // Skipped while an error is showing, so a failed silent login is not resubmitted
            // automatically.
            if (SilentInstallerService.IsSilentMode && !isErrorState)
            {
                Dispatcher.Invoke(() =>
                {
                    Button1_Click(this, new RoutedEventArgs());
                });
            }
        }
        private async void Button1_Click(object sender, RoutedEventArgs e)
        {
            // After three attempts the click is ignored entirely and the fields are left as they
            // are.
            if (tries < 3)
            {
                tries++;
                Block(true);

                // Values are read on the UI thread before Task.Run, because the worker cannot
                // touch controls.
                var login = emailLabel.Text;
                var password = passwordLabel.Password;
                var error = ErrCode.NONE;
                if (authorizationService != null)
                {
                    Logger.Write("尝试授权");
                    await Task.Run(() =>
                    {
                        // With saved credentials, the user object from FillCredentials, which
                        // carries the stored hash, is reused; otherwise a new one is built from
                        // the typed values.
                        if (!dirtyFlag)
                        {
                            user = new User
                            {
                                Login = login,
                                Password = password
                            };
                        }
                        authorizationService.Authorize(user);
                        error = authorizationService.ErrorCode;
                    });
                }
                if (error == ErrCode.NONE)
                {
                    // Clears the error display before the license is fetched on a worker thread.
                    ChangeState(false);
                    await Task.Run(() => { return authorizationService.GetLicense(); });
                    try
                    {
                        if (authorizationService.ErrorCode == ErrCode.NONE)
                        {
                            // A license for this product goes straight to installation; otherwise
                            // a non-empty accessibility list sends the user to the license page to
                            // choose.
                            if (authorizationService.ProductLicense != null)
                            {
                                control.NextPage(PageName.InstallationPage);
                            }
                            else if (authorizationService.Accessibilities.Count != 0)
                            {
                                control.NextPage(PageName.LicensePage);
                            }
                        }
                        else
                        {
                            // The enum description of the service's error code becomes the
                            // message, and the page offers a retry.
                            control.ErrorPage(id, new ErrorPageInfo
                            {
                                IsManyMessages = false,
                                IsRepeatable = true,
                                Title = "获取授权信息出错",
                                Message = EnumSupport.GetEnumDescription(authorizationService.ErrorCode)
                            });
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Logger.Write("获取授权出错", ex);
                        control.ErrorPage(id, new ErrorPageInfo
                        {
                            IsRepeatable = true,
                            Message = "授权信息未获取",
                            Title = "获取授权信息出错"
                        });
                    }
                }
                else if (error == ErrCode.WAN_PROTOCOL_ERROR_NEED_CALM)
                {
                    Logger.Write("过多登录尝试");
                    ChangeState(true, "过多登录尝试");
                    Block(false);
                }
                else if (error == ErrCode.WAN_PROTOCOL_ERROR_CANT_CONNECT)
                {
                    Logger.Write("未连接到授权服务器");
                    ChangeState(true, "未连接到授权服务器");
                    Block(false);

                }
                else
                {
                    Logger.Write("授权出错" + error.ToString());
                    ChangeState(true);
                    Block(false);
                }
            }
        }

        private void RemindLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Write("打开外链");
                Process.Start($"https://userarea.vendor.example/lk/ForgetPassword.aspx");
            }
            catch (System.Exception err)
            {
                Logger.Write("错误打开连接：", err);
            }
        }

        /// <summary>
        /// Shows or hides the error icon and message, and moves the button and reminder link down
        /// to make room while the error is shown. A null message means bad credentials and restores
        /// the default text.
        /// </summary>
        private void ChangeState(bool isErrorState, string message = null)
        {
            this.isErrorState = isErrorState;
            if (!isErrorState)
            {
                errorIcon.Visibility = Visibility.Hidden;
                errorMessage.Visibility = Visibility.Hidden;
                loginButton.Margin = new Thickness(180, 222, 180, 0);
                remindLabel.Margin = new Thickness(0, 0, 0, 108);
            }
            else
            {
                errorIcon.Visibility = Visibility.Visible;
                errorMessage.Visibility = Visibility.Visible;
                loginButton.Margin = new Thickness(180, 263, 180, 0);
                remindLabel.Margin = new Thickness(0, 0, 0, 67);
                if (message != null)
                {
                    errorMessage.Text = message;
                }
                else
                {
                    Logger.Write("无效的邮箱/密码组合");
                    errorMessage.Text = "无效的邮箱和密码组合";
                }
            }
        }

        /// <summary>
        /// Disables input during a request and swaps the button text for the loading indicator.
        /// </summary>
        private void Block(bool isBlocked)
        {
            loginButton.IsEnabled = !isBlocked;
            emailLabel.IsEnabled = !isBlocked;
            passwordLabel.IsEnabled = !isBlocked;
            remindLabel.IsEnabled = !isBlocked;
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

        /// <summary>
        /// Focusing the email box while saved credentials are shown wipes both fields, so the user
        /// types fresh credentials instead of editing the saved hash.
        /// </summary>
        private void emailLabel_GotFocus(object sender, RoutedEventArgs e)
        {
            if (dirtyFlag)
            {
                dirtyFlag = false;
                emailLabel.Text = "";
                passwordLabel.Password = "";
            }
        }

        public void Pause() { }

        public void Continue() { }

        /// <summary>
        /// Runs each time the page is shown: it resets the attempt count and the saved-credentials
        /// flag, refills the fields on the UI thread, unblocks input and hides any error.
        /// </summary>
        public void Prepare(object param = null)
        {
            tries = 0;
            dirtyFlag = false;
            Dispatcher.Invoke(FillCredentials);
            Block(false);
            if (isErrorState)
            {
                ChangeState(false, null);
            }
        }

        /// <summary>
        /// Any edit gives three fresh attempts and hides a showing error.
        /// </summary>
        private void TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            tries = 0;
            if (isErrorState)
            {
                ChangeState(false, null);
            }
        }
        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            tries = 0;
            if (isErrorState)
            {
                ChangeState(false, null);
            }
        }

        /// <summary>
        /// Silent-mode login takes priority and is used as given. Otherwise, saved data read from
        /// the registry by manufacturer, locale and product name fills the email with the login
        /// resolved by the user-area service and the password box with the stored hash, and marks
        /// the fields as saved. With no saved user both fields are cleared; a saved user missing a
        /// login or hash leaves the fields unchanged.
        /// </summary>
        private void FillCredentials()
        {
            if (!string.IsNullOrEmpty(SilentInstallerService.InputLogin))
            {
                emailLabel.Text = SilentInstallerService.InputLogin;
                passwordLabel.Password = SilentInstallerService.InputPassword;
                dirtyFlag = false;
            }
            else
            {
                user = InstGlobal.UserAuthInfo.GetAuthInfoFromRegistry(product.ProductDescription.Manufacturer,
                product.ProductDescription.Locale,
                product.ProductDescription.Name);
                var error = ErrCode.NONE;
                if (user != null)
                {
                    if (!string.IsNullOrEmpty(user.Login) && !string.IsNullOrEmpty(user.PasswordHash))
                    {
                        emailLabel.Text = UserAreaFunctions.Instance.ResolveUserLogin(user.Login, out error);
                        passwordLabel.Password = user.PasswordHash;
                        dirtyFlag = true;
                    }
                }
                else
                {
                    emailLabel.Text = "";
                    passwordLabel.Password = "";
                }
            }
        }
    }
}
