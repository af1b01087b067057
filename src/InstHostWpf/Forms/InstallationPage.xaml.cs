/*
 * Runs the actual install, update or uninstall of the product held by the shared instruction
 * loader and reports the outcome. Prepare picks the mode and install path from the product status
 * and must run before DoWork, which starts a background thread calling the product's Install or
 * Uninstall. The product reports back through the processor callbacks: progress moves the bar, the
 * first error is recorded and shown, and completion leads to the success page or an error page.
 * Pause and Continue gate progress reports through a reset event, which the window uses to hold
 * the install thread while its exit confirmation is open.
 */
using InstGlobal.UserAuth;
using InstHostWpf.Services;
using InstInterface;
using SupportLib;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Логика взаимодействия для InstallationPage.xaml
    /// </summary>
    public partial class InstallationPage : System.Windows.Controls.Page, IPage, IProductInstallInstructionProcessor
    {
        private PageControl control;
        private PageName id;
        /// <summary>
        /// Set by the first reported error so later errors in the same run are ignored; Prepare
        /// clears it.
        /// </summary>
        private bool abortPending;
        private IProductInstallInstruction product;
        public AuthorizationService authorizationService;
        public string InstallPath { get; set; }
        public string ChosenPath { get; set; }
        /// <summary>
        /// Set by the window when the user confirms exit during an install. InstallProcessDone then
        /// shows a repeatable interruption error instead of the stored error message.
        /// </summary>
        public bool IsAbortedByUser { get; set; }
        private bool isSuccess;
        private string lastErrorMessage;
        private string errorType;
        private string reverseType;
        private bool uninstallMode;
        private Thread installThread;
        /// <summary>
        /// Starts signalled, so reports pass freely. Pause resets it, and the next ReportProgress
        /// call then blocks until Continue sets it again.
        /// </summary>
        private readonly ManualResetEventSlim installRunning = new ManualResetEventSlim(true);

        public bool IsWorkNeeded()
        {
            return true;
        }

        public void DoWork()
        {
            // The product runs on its own thread so the UI thread stays free; the callbacks below
            // marshal their control changes through the Dispatcher.
            installThread = new Thread(() =>
            {
                if (uninstallMode)
                {
                    product.Uninstall();
                }
                else
                {
                    product.Install(InstallPath);
                }
            });
            installThread.Start();
        }

        public InstallationPage()
        {
            InitializeComponent();
            messageLabel.Text = "请稍等，所有相关进程将在几分钟内完成！";
            errorType = "安装出错";
            reverseType = "撤销安装";
        }

        public InstallationPage(PageControl control) : this()
        {
            this.control = control;
            id = PageName.InstallationPage;
        }

        /// <summary>
        /// Blocks the calling thread while the page is paused. It then posts the value with
        /// BeginInvoke, so the caller does not wait for the UI to draw it.
        /// </summary>
        public void ReportProgress(string operationName, int progressState, bool writeToLog = true)
        {
            installRunning.Wait();
            Dispatcher.BeginInvoke((Action)(() =>
            {
                ProgressBar.Value = progressState;
            }));
        }

        /// <summary>
        /// Only the first error of a run is handled. Title and message are joined as "title: \n
        /// message", or just the title when the message is empty. The result is stored for
        /// InstallProcessDone and shown as a repeatable error page on the UI thread.
        /// </summary>
        public void InstallProcessError(string errorTitle, string errorMessage)
        {
            if (abortPending)
            {
                return;
            }

            abortPending = true;
            try
            {
                var completeMessage = errorTitle + (string.IsNullOrEmpty(errorMessage) ? "" : ": \n" + errorMessage);
                lastErrorMessage = completeMessage;
                Logger.Write("撤销安装");

                Dispatcher.BeginInvoke((Action)(() =>
                {
                    SendErrorMessage(errorType + " ", completeMessage, true);
                }));
            }
            catch (Exception e)
            {
                SendErrorMessage("还原错误：", e.Message, false, e);
            } 
        }

        /// <summary>
        /// On success, moves to the success page. On failure, shows a non-repeatable error with the
        /// stored message, or a repeatable one if the user aborted, then resets the page so it can
        /// run again.
        /// </summary>
        public void InstallProcessDone(bool isSuccess)
        {
            this.isSuccess = isSuccess;

            if (isSuccess)
            {
                control.NextPage(PageName.SuccessPage);
            }
            else
            {
                if (!IsAbortedByUser)
                {
                    SendErrorMessage("安装出错", lastErrorMessage, false);
                    
                }
                else
                {
                    SendErrorMessage("安装出错", "用户中断", true);
                }

                ResetState();
            }
        }

        /// <summary>
        /// Logs, then asks the page controller for an error page, passing this page's id and a
        /// title built from the current error wording (install or removal) and the product name.
        /// </summary>
        private void SendErrorMessage(string loggerMessage, string errorMessage, bool isRepeatable, Exception exception = null)
        {
            Logger.Write(loggerMessage, exception);
            control.ErrorPage(id, new ErrorPageInfo
            {
                Title = $"{errorType} {product.ProductDescription.Name}",
                Message = errorMessage,
                IsRepeatable = isRepeatable
            });

        }

        /// <summary>
        /// Clears the abort flag and the product's licenses. Then, on the UI thread, it restores
        /// the bar colour, sets progress to zero and rewrites the product label.
        /// </summary>
        public void ResetState()
        {
            IsAbortedByUser = false;
            product.Licenses.Clear();
            var description = product.ProductDescription;

            Dispatcher.Invoke(() =>
            {
                ProgressBar.Foreground = new SolidColorBrush(Color.FromArgb(255, 70, 140, 210));
                ProgressBar.Value = 0;

                productInfoLabel.Text = String.Format("安装中 {0}: {1}, v. {2}", description.Name, description.Locale, description.Version);

            });
        }

        public void Pause()
        {
            installRunning.Reset();
        }

        public void Continue()
        {
            installRunning.Set();
        }

        /// <summary>
        /// The product status decides the mode. Install uses the validated path; update uses the
        /// path stored by the path page; delete switches to removal wording and uninstall mode; an
        /// auth-only update takes the stored path only when a silent-mode path was given. Any
        /// exception ends the installer with an error.
        /// </summary>
        public void Prepare(object param = null)
        {
            abortPending = false;
            IsAbortedByUser = false;
            try
            {
                authorizationService = AuthorizationService.GetInstance();
                product = InstructionLoader.GetInstance().product;
                authorizationService.CurrentProduct = product;
                var description = product.ProductDescription;
                productInfoLabel.Text = String.Format("安装中 {0}: {1}, v. {2}", description.Name, description.Locale, description.Version);
                if (product.Status == ProductInstructionStatusEnum.InstallProduct)
                {
                    InstallPath = PathValidationService.GetInstance().Path;
                    uninstallMode = false;
                }
                else if (product.Status == ProductInstructionStatusEnum.UpdateProduct)
                {
                    InstallPath = InstructionLoader.GetInstance().ChosenPath;
                    uninstallMode = false;
                }
                else if (product.Status == ProductInstructionStatusEnum.Delete)
                {
                    productInfoLabel.Text = String.Format(" {0}: {1}, v. {2} 删除中", description.Name, description.Locale, description.Version);
                    errorType = "消除错误";
                    reverseType = "还原删除";
                    uninstallMode = true;
                }
                else if (product.Status == ProductInstructionStatusEnum.UpdateOnlyModeAuth &&
                    !string.IsNullOrEmpty(SilentInstallerService.InputInstallPath))
                {
                    InstallPath = InstructionLoader.GetInstance().ChosenPath;
                }

                // Shrinks the font one point at a time until the text fits. With an unset (NaN)
                // label width the comparison is false, so the size is kept.
                while (IsTextTrimmed())
                {
                    productInfoLabel.FontSize--;
                }
            }
            catch (Exception e)
            {
                Logger.Write(e.Message, e);
                control.ExitWithError();
            }
        }

        /// <summary>
        /// Measures the label text in its current typeface and size with FormattedText and compares
        /// that width, in device-independent units, with the label's set Width.
        /// </summary>
        private bool IsTextTrimmed()
        {
            var typeface = new Typeface(productInfoLabel.FontFamily, productInfoLabel.FontStyle, productInfoLabel.FontWeight, productInfoLabel.FontStretch);
            var formattedText = new FormattedText(
                productInfoLabel.Text,
                Thread.CurrentThread.CurrentCulture,
                productInfoLabel.FlowDirection,
                typeface,
                productInfoLabel.FontSize,
                productInfoLabel.Foreground);

            return formattedText.Width > productInfoLabel.Width;
        }
    }
}
