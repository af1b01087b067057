/*
 * Modal window that re-authorizes a user for a product, pre-filling the login and a stored
 * password hash read from the registry. Prepare loads the stored user. The click handler sends
 * that user to Authorize on a background task and sets DialogResult to true on success. The change
 * and focus handlers set the loginChanged and passwordChanged flags, which decide whether typed
 * values replace the stored ones. Up to three attempts are allowed until the user edits a field
 * again.
 */
using InstHostWpf.Services;
using SupportLib;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Логика взаимодействия для ReloadLicenseWindow.xaml
    /// </summary>
    public partial class ReloadLicenseWindow : Window
    {
        /// <summary>
        /// Attempts since the last edit or Prepare; Button1_Click ignores clicks once it reaches 3.
        /// </summary>
        private int tries;

        /// <summary>
        /// User passed to Authorize: loaded from the registry in Prepare or a new empty one, with
        /// Login and Password overwritten only from fields the user changed.
        /// </summary>
        private InstGlobal.UserAuth.User user;

        private InstInterface.ProductDescription product;

        private bool isErrorState;

        private AuthorizationService authorizationService;

        /// <summary>
        /// Until set, the stored login is sent unchanged even though the box shows the resolved
        /// form of it.
        /// </summary>
        private bool loginChanged;

        /// <summary>
        /// Until set, the box holds the stored hash and user.Password is left untouched.
        /// </summary>
        private bool passwordChanged;

        public ReloadLicenseWindow()
        {
            InitializeComponent();
            title.Text = "到CyneRex验证";
            email.Text = "E-mail:";
            password.Text = "密码：";
            errorMessage.Text = "无效的邮箱和密码组合";
            buttonText.Content = "登录并继续";
            RemindLink.Inlines.Clear();
            RemindLink.Inlines.Add("密码提示");
            tries = 0;
        }

        public ReloadLicenseWindow(InstInterface.ProductDescription product) : this()
        {
            this.product = product;
            ChangeState(false, null);
            authorizationService = AuthorizationService.GetInstance();
            Prepare();

        }
        public ReloadLicenseWindow(InstInterface.ProductDescription product, SplashScreen splash) : this(product)
        {
            if (splash != null)
                splash.Close(new TimeSpan(0, 0, 0));
        }

        private void Prepare(object param = null)
        {
            tries = 0;
            this.Dispatcher.Invoke(() =>
            {
                // The service is given the product before the stored credentials are loaded for
                // that product's manufacturer, locale and name.
                authorizationService.CurrentProductDescription = product;
                user = InstGlobal.UserAuthInfo.GetAuthInfoFromRegistry(product.Manufacturer, product.Locale, product.Name);
                ErrCode error;
                if (user != null)
                {
                    // The boxes are filled only when both login and hash are present; a stored
                    // user missing either is still used but shows empty fields.
                    if (!string.IsNullOrEmpty(user.Login) && !string.IsNullOrEmpty(user.PasswordHash))
                    {
                        emailLabel.Text = SupportLib.UserAreaFunctions.Instance.ResolveUserLogin(user.Login, out error);
                        // The hash fills the box only for display; user.Password is taken from the
                        // box only after passwordChanged is set.
                        passwordLabel.Password = user.PasswordHash;
                    }
                }
                else
                {
                    user = new InstGlobal.UserAuth.User();
                    emailLabel.Text = "";
                    passwordLabel.Password = "";
                }
            });
            
            Block(false);
            if (isErrorState)
            {
                ChangeState(false, null);
            }
            // Cleared after the fill, so that change events raised by filling the boxes do not
            // count as user edits.
            loginChanged = false;
            passwordChanged = false;
        }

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

        private void ChangeState(bool isErrorState, string message = null)
        {
            this.isErrorState = isErrorState;
            if (!isErrorState)
            {
                errorIcon.Visibility = Visibility.Hidden;
                errorMessage.Visibility = Visibility.Hidden;
                loginButton.Margin = new Thickness(180.0, 222.0, 180.0, 0.0);
                remindLabel.Margin = new Thickness(0.0, 0.0, 0.0, 108.0);
            }
            else
            {
                errorIcon.Visibility = Visibility.Visible;
                errorMessage.Visibility = Visibility.Visible;
                loginButton.Margin = new Thickness(180.0, 263.0, 180.0, 0.0);
                remindLabel.Margin = new Thickness(0.0, 0.0, 0.0, 67.0);
                if (message != null)
                {
                    errorMessage.Text = message;
                }
                else
                {
                    InstInterface.Logger.Write("无效的邮箱/密码组合");
                    errorMessage.Text = "无效的邮箱和密码组合";
                }
            }
        }

        private async void Button1_Click(object sender, RoutedEventArgs e)
        {
            
            // Example: after three failed attempts a fourth click does nothing until TextChanged
            // or PasswordChanged sets tries back to 0.
            if (tries < 3)
            {
                tries++;
                Block(true);
                if (passwordChanged)
                {
                    user.Password = passwordLabel.Password;
                }
                if (loginChanged)
                {
                    user.Login = emailLabel.Text;
                }
                ErrCode error = ErrCode.None;
                // With no service instance no call is made and error keeps its initial None, which
                // the next branch treats as success.
                if (authorizationService != null)
                {
                    InstInterface.Logger.Write("尝试授权");
                    // Authorize runs off the UI thread, and the ErrorCode it leaves on the service
                    // is copied before control returns here.
                    await Task.Run(delegate
                    {
                        authorizationService.Authorize(user);
                        error = authorizationService.ErrorCode;
                    });
                }
                if (error == ErrCode.None)
                {
                    InstInterface.Logger.Write("授权成功");
                    ChangeState(false);
                    // Setting DialogResult closes a window shown with ShowDialog and reports
                    // success to the caller; the controls are left blocked.
                    base.DialogResult = true;
                }
                else if (error == ErrCode.CreateSessionUsersLimitError)
                {
                    InstInterface.Logger.Write("过多登录尝试");
                    ChangeState(true, "过多登录尝试");
                    Block(false);
                }
                else
                {
                    InstInterface.Logger.Write("授权出错" + error.ToString());
                    ChangeState(true);
                    Block(false);
                }
            }
        }

        private void RemindLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InstInterface.Logger.Write("打开外链");
                Process.Start("https://userarea.example/lk/ForgetPassword.aspx");
            }
            catch (Exception exc)
            {
                InstInterface.Logger.Write("错误打开连接：", exc);
            }
        }

        private void emailLabel_GotFocus(object sender, RoutedEventArgs e)
        {
            // The first focus on either field clears the prefilled value, so the user types a
            // fresh login or password rather than editing the resolved login or stored hash; later
            // focuses keep the text.
            if (sender is TextBox textBox)
            {
                if (!loginChanged)
                {
                    textBox.Text = "";
                }
                loginChanged = true;
            }
            if (sender is PasswordBox passwordBox && !passwordChanged)
            {
                passwordBox.Password = "";
                passwordChanged = true;
            }
        }

        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            // Editing restores the three attempts and hides a shown error.
            tries = 0;
            loginChanged = true;
            if (isErrorState)
            {
                ChangeState(false);
            }
        }

        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            tries = 0;
            passwordChanged = true;
            if (isErrorState)
            {
                ChangeState(false);
            }
        }
    }
}
