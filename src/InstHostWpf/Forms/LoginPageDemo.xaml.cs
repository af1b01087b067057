/*
 * Login page for the demo-with-license flow: it checks the entered or stored credentials through
 * AuthorizationService, then requests the license and either moves on to the installation page or
 * hands an error to PageControl. Prepare fills the form, optionally from credentials saved for the
 * product, and sets dirtyFlag when the fields hold those saved values; Button1_Click then sends
 * the saved User instead of building one from the text. Block and ChangeState switch the form
 * between busy, normal and error layouts, and tries caps the attempts until a field is edited.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using InstInterface;
using SupportLib;
using InstGlobal.UserAuth;

namespace InstHostWpf.Forms
{
    public partial class LoginPageDemo : Page, IPage
    {
        /// <summary>
        /// Returning false means PageControl never schedules DoWork for this page.
        /// </summary>
        public bool IsWorkNeeded()
        { 
            return false;            
        }
        private InstInterface.PageName id;
        #region  Поля и свойства

        public InstHostWpf.Services.AuthorizationService authorizationService;
        private bool isErrorState;
        private PageControl control;
        private InstInterface.IProductInstallInstruction product;
        /// <summary>
        /// True while the fields show values the user did not type (startup text or saved
        /// credentials); cleared by the first focus of the e-mail box or by Prepare.
        /// </summary>
        private bool dirtyFlag;
        /// <summary>
        /// User sent to the service; built from the text only when dirtyFlag is false, otherwise
        /// the one loaded in Prepare is reused.
        /// </summary>
        private User user;
        /// <summary>
        /// Number of clicks since the last reset; Button1_Click ignores clicks once it reaches 3,
        /// and editing a field or Prepare sets it back to 0.
        /// </summary>
        private int tries;        

        #endregion

        #region Методы
        #region Конструкторы

        /// <summary>
        /// Конструктор для окна установщика
        /// </summary>
        public LoginPageDemo()
        {
            InitializeComponent();
            title.Text = "到Cynerex验证";
            email.Text = "E-mail:";
            password.Text = "密码：";
            errorMessage.Text = "无效的邮箱和密码组合";
            buttonText.Content = "登录并继续";

            RemindLink.Inlines.Clear();
            RemindLink.Inlines.Add("密码提示");
            RegisterLink.Inlines.Clear();
            RegisterLink.Inlines.Add("注册");

            // Marks the fields as holding placeholder content so that the first focus of the
            // e-mail box empties them.
            dirtyFlag = true;
        }

        /// <summary>
        /// Конструктор для класса LoginPageDemo. Используется в PageControl
        /// </summary>        
        /// <param name="control">Контроллер страниц окна установщика</param>
        public LoginPageDemo(PageControl control) : this()
        {
            this.control = control;
            try
            {
                Logger.Write("初始化验证服务");
                // The service and the loaded instruction are resolved once per page instance; any
                // failure ends the whole process through ExitWithError.
                if (authorizationService == null) authorizationService = InstHostWpf.Services.AuthorizationService.GetInstance();
                product = InstHostWpf.Services.InstructionLoader.GetInstance().product;
                authorizationService.CurrentProduct = product;
            }
            catch (Exception e)
            {
                Logger.Write("授权服务初始化中的错误：", e);
                control.ExitWithError();
            }
            id = InstInterface.PageName.LoginPage;
            ChangeState(false);            
        }

        #endregion

        public void DoWork()
        { 
        }

        private async void Button1_Click(object sender, RoutedEventArgs e)
        {
            // The fourth and later clicks do nothing until tries is reset.
            if (tries >= 3) return;
            tries++;
            Block(true);
            string login = emailLabel.Text;
            string password = passwordLabel.Password;
            ErrCode error = ErrCode.None;
            if (authorizationService != null)
            {
                Logger.Write("尝试授权");
                // Authorize runs on a worker thread so the busy indicator keeps animating; the
                // result comes back through the captured error variable, which stays None when no
                // service exists.
                await Task.Run(() =>
                {
                    if (!dirtyFlag)
                    {
                        user = new User() { Login = login, Password = password};
                    }
                    authorizationService.Authorize(user);
                    error = authorizationService.ErrorCode;
                });
            }
            if (error == ErrCode.None)
            {
                ChangeState(false);
                // The return value of GetLicense is discarded and its outcome is read from
                // ErrorCode afterwards. The form stays blocked on this path because the page is
                // left either way.
                await Task.Run(() => { return authorizationService.GetLicense(); }); 
                try
                {
                    if (authorizationService.ErrorCode != ErrCode.None)
                    {
                        // A failed license request goes to the error page marked as repeatable,
                        // with the error code's enum description as its message.
                        ErrorPageInfo info = new ErrorPageInfo();
                        info.IsManyMessages = false;
                        info.IsRepeatable = true;
                        info.Title = "获取授权信息出错";
                        info.Message = authorizationService.ErrorCode.GetEnumDescription();
                        control.ErrorPage(id, info);
                        return;
                    }
                    else
                    {
                        control.NextPage(InstInterface.PageName.InstallationPage);
                    }
                }
                catch (Exception exp)
                {
                    Logger.Write("获取授权出错", exp);
                    ErrorPageInfo info = new ErrorPageInfo(){IsRepeatable = true, Message = "授权信息未获取", Title ="获取授权信息出错"};
                    control.ErrorPage(id, info);
                }                
            }
            else if (error == ErrCode.LoginWithPasswordShouldBeBlocked)
            {
                // Blocked-IP and unreachable-server errors show their own messages; every other
                // code falls back to the default invalid-credentials text. All three branches
                // unlock the form for another try.
                Logger.Write("过多登录尝试");
                ChangeState(true, "过多登录尝试：禁用该IP");
                Block(false);
            }
            else if (error == ErrCode.FailToConnectToAuthorizationServer)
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

        /// <summary>
        /// Обрабатывает нажатие на кнопку регистрации
        /// </summary>     
        private void RegisterLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                control.NextPage(InstInterface.PageName.RegistrationPage);
            }
            catch (Exception exp)
            {
                Logger.Write("错误打开连接：", exp);
            }            
        }

        /// <summary>
        /// Обрабатывает нажатие на кнопку напоминания о пароле
        /// </summary>        
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Параметры события</param>
        private void RemindLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Write("打开外链");
                // Opens the fixed password-recovery address through the shell; a failure is only
                // logged and the page stays as it is.
                Process.Start("https://userarea.cynerex.example/lk/ForgetPassword.aspx");
            }
            catch (Exception exp)
            {
                Logger.Write("错误打开连接：", exp);
            }
        }        

        /// <summary>
        /// Disables every input and link while a request is running and swaps the button caption
        /// for the loading indicator; Block(false) reverses both.
        /// </summary>
        private void Block (bool isBlocked)
        {
            loginButton.IsEnabled = !isBlocked;
            emailLabel.IsEnabled = !isBlocked;
            passwordLabel.IsEnabled = !isBlocked;
            remindLabel.IsEnabled = !isBlocked;
            registerLabel.IsEnabled = !isBlocked;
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
        /// Изменяет состояние на странице. Состояние ошибки или стандартное состояние
        /// </summary>        
        /// <param name="isErrorState">Показывает в какое состояние изменить страницу(true - состояние ошибки,false - стандартное состояние)</param>
        private void ChangeState(bool isErrorState, string message = null)
        {
            this.isErrorState = isErrorState;
            // The error state pushes the button, reminder link, register link and separator down
            // by 41 px to make room for the message: the button's top margin goes from 222 to 263
            // and the reminder link's bottom margin from 108 to 67.
            if (isErrorState == false)
            {                
                errorIcon.Visibility = Visibility.Hidden;
                errorMessage.Visibility = Visibility.Hidden;
                loginButton.Margin = new Thickness(180, 222, 180, 0);
                remindLabel.Margin = new Thickness(184, 0, 345, 108);
                registerLabel.Margin = new Thickness(353, 277, 186, 0);
                separator.Margin = new Thickness(321, 282, 329, 0);               
            }
            else
            {                
                errorIcon.Visibility = Visibility.Visible;
                errorMessage.Visibility = Visibility.Visible;
                loginButton.Margin = new Thickness(180, 263, 180, 0);
                remindLabel.Margin = new Thickness(184, 0, 345, 67);
                registerLabel.Margin = new Thickness(353, 318, 186, 0);
                separator.Margin = new Thickness(321, 323, 329, 0);               
                // With no message, the generic failed-login text replaces any earlier message.
                if (message != null)
                {
                    errorMessage.Text = message;
                }
                else
                {
                    Logger.Write("无效的邮箱/密码组合");
                    errorMessage.Text = "登录失败。无效的邮箱密码组合";
                }                
            }
        }
        private void emailLabel_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only the first focus after placeholder or saved values clears both fields, so saved
            // credentials are dropped once the user starts entering a new e-mail.
            if (dirtyFlag)
            {
                dirtyFlag = false;
                emailLabel.Text = "";
                passwordLabel.Password = "";
            }
        }
        /// <summary>
        /// Задает значения полям по умолчанию
        /// </summary>
        public void ResetState()
        {
            emailLabel.Text = "";
            passwordLabel.Password = "";
            if (isErrorState)
            {
                ChangeState(false);
            }
        }

        #region IPage
        /// <summary>
        /// Подготавливает страницу к отображению. Оставляет значения полям по умолчанию. Изменяет состояние страницы на стандартное, если оно было ошибочным.
        /// </summary>
        /// <param name="param">Значения email поля</param>
        public void Prepare(object param = null)
        {
            // Each showing starts with a fresh attempt count and assumes typed credentials until
            // saved ones are loaded below.
            tries = 0;
            dirtyFlag = false;
            this.Dispatcher.Invoke(() =>
            {
                // A non-null param is taken as the e-mail to show; otherwise saved credentials for
                // the product's manufacturer, locale and name are looked up.
                if (param != null)
                {
                    emailLabel.Text = (string)param;
                }
                else
                {
                    user = InstGlobal.UserAuthInfo.GetAuthInfoFromRegistry(product.ProductDescription.Manufacturer, product.ProductDescription.Locale, product.ProductDescription.Name);
                    ErrCode code = ErrCode.None;
                    if (user != null)
                    {
                        // The password box receives the stored hash rather than a password, and
                        // dirtyFlag makes Button1_Click send the saved User as is. Without both a
                        // login and a hash the fields are left untouched.
                        if (!String.IsNullOrEmpty(user.Login) && !String.IsNullOrEmpty(user.PasswordHash))
                        {
                            emailLabel.Text = UserAreaFunctions.Instance.ResolveUserLogin(user.Login, out code);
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
            });
            // Unlocks the form, which may still be blocked from an earlier visit that ended on the
            // error page.
            Block(false);
            if (isErrorState) ChangeState(false);
        }

        public void Pause()
        { 
        
        }

        public void Continue()
        { 
        
        }
        /// <summary>
        /// Обрабатывает изменение значений в полях. Сбрасывает количество попыток входа. 
        /// Возвращает в стандартное состояние, если оно было ошибочным.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit re-arms the three attempts and hides a shown error.
            tries = 0;
            if (this.isErrorState) ChangeState(false);
        }

        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            tries = 0;
            if (this.isErrorState) ChangeState(false);
        }        
        #endregion
        #endregion        
    }
}
