/*
 * Lets the user pick the install folder. Each edit of the path box is checked by a shared path
 * validation service, and the continue button is enabled only for states the service accepts.
 * Prepare must run before validation does anything, since it fetches the service, seeds a default
 * path and re-validates. On continue, the chosen path is stored on the shared instruction loader
 * and the page routes on: fresh installs of certain product families go to the external assemblies
 * page when earlier installs left files there, otherwise to login, and free demos go straight to
 * installation. In silent mode, DoWork fills in the path from the silent input and confirms
 * automatically.
 */
using InstHostWpf.Services;
using InstInterface;
using System;
using System.Diagnostics;
using System.Windows;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Логика взаимодействия для InstallPathPage.xaml
    /// </summary>
    public partial class InstallPathPage : System.Windows.Controls.Page, IPage
    {
        private PageControl control;
        private PageName id;
        private PathValidationService service;

        /// <summary>
        /// Returns true only in silent mode, the one case where DoWork has anything to do.
        /// </summary>
        public bool IsWorkNeeded()
        {
            return SilentInstallerService.IsSilentMode;
        }

        public InstallPathPage()
        {
            InitializeComponent();
            title.Text = "选择安装路径";
            messageLabel.Text = "*该路径可能只包含拉丁字母符号";
            ChooseButton.Content = "选择...";
            continueButton.Content = "继续";
        }

        public InstallPathPage(PageControl control) : this()
        {
            this.control = control;
            id = PageName.InstallPathPage;
            // The error label starts hidden; PathValidation shows it only when the path is
            // rejected.
            errorLabel.Visibility = Visibility.Hidden;
        }

        //for silent mode
        public void DoWork()
        {
            if (SilentInstallerService.IsSilentMode)
            {
                // Marshals onto the UI thread so controls can be touched. Setting the text raises
                // TextChanged, which validates synchronously, so the IsEnabled check below already
                // reflects the new path.
                Dispatcher.Invoke(() =>
                {
                    if (!string.IsNullOrEmpty(SilentInstallerService.InputInstallPath))
                    {
                        PathTextBox.Text = SilentInstallerService.InputInstallPath;
                    }

                    // Confirms only when validation left the button enabled; a rejected path or
                    // too little disk space leaves the silent run on this page.
                    if (continueButton.IsEnabled)
                    {
                        ConfirmButton_Click(this, new RoutedEventArgs());
                    }
                });
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // Stores the service's copy of the path, not the raw text box, on the shared loader,
            // where later pages read it as ChosenPath.
            InstructionLoader.GetInstance().ChosenPath = service.Path;
            var iInstruction = InstructionLoader.GetInstance().product;

            var productName = iInstruction.ProductDescription.Name;
            var productStatus = InstructionLoader.GetInstance().product.Status;

            // Names are matched by substring, and only fresh installs take this branch. They skip
            // the demo checks below and go to the external assemblies page when NeedShowEaPage
            // finds files, otherwise to login.
            if ((productName.Contains("ZennoPoster") ||
                productName.Contains("ZennoDroid") ||
                productName.Contains("ZennoBox") ||
                productName.Contains("ProjectMaker")) && productStatus == ProductInstructionStatusEnum.InstallProduct)
            {
                if (NeedShowEaPage())
                {
                    control.NextPage(PageName.ExternalAssembliesPage);
                }
                else
                {
                    control.NextPage(PageName.LoginPage);
                }
                return;
            }

            // Custom params are compared with the exact string "true". A free demo goes straight
            // to installation with no login; every other case goes to login.
            if (InstructionLoader.GetInstance().product.GetCustomParam("IsFreeDemo") == "true")
            {
                control.NextPage(PageName.InstallationPage);
            }
            else if(iInstruction.GetCustomParam("IsDemoWithLicense") == "true")
            {
                control.NextPage(PageName.LoginPage);
            }
            else
            {
                control.NextPage(PageName.LoginPage);
            }
            return;
        }

        /// <summary>
        /// Walks the current user's registry three levels deep (locale, product, version) under the
        /// vendor key. It returns true as soon as any version's InstallDir has an
        /// ExternalAssemblies folder with at least one file in any subfolder. Any exception is
        /// logged and counts as false, so a failure only hides the optional page.
        /// </summary>
        private bool NeedShowEaPage()
        {
            try
            {
                foreach (var locale in RegistryActions.GetSubKeys(Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\CyneRex")))
                {
                    foreach (var product in RegistryActions.GetSubKeys(locale))
                    {
                        foreach (var version in RegistryActions.GetSubKeys(product))
                        {
                            var installDir = version?.GetValue("InstallDir")?.ToString() + "\\Progs\\ExternalAssemblies\\"; 
                            if (System.IO.Directory.Exists(installDir))
                            {
                                if (System.IO.Directory.GetFiles(installDir, "*.*", System.IO.SearchOption.AllDirectories).Length > 0)
                                { return true; } // при наличии файлов в папке ExternalAssemblies - включается страница EAPage.xaml
                            }
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.WriteE("准备选择扩展组件时出错。信息：" + ex.Message + " StackTrace: " + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Opens a WinForms folder picker. A chosen folder is written to the text box, whose
        /// TextChanged handler then validates it. Any exception here ends the installer with an
        /// error.
        /// </summary>
        private void ChooseButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.Write("初始化目录对话");
            try
            {
                var dialog = new System.Windows.Forms.FolderBrowserDialog()
                {
                    Description = "选择已安装路径"
                };

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    PathTextBox.Text = dialog.SelectedPath;
                }
            }
            catch (Exception ex)
            {
                Logger.Write("安装出错", ex);
                control.ExitWithError();
            }
        }

        private void PathTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            PathValidation();
        }

        /// <summary>
        /// Does nothing until Prepare has fetched the service. The raw text is handed to the
        /// service, and CurrentPathState decides the UI: a folder that does not exist yet is
        /// accepted like a correct one, while an invalid path or too little disk space shows a
        /// message and disables continue. Any other state leaves the UI as it was.
        /// </summary>
        private void PathValidation()
        {
            if (service != null)
            {
                service.Path = PathTextBox.Text;
                switch (service.CurrentPathState)
                {
                    case PathState.FolderNotFound:
                        errorLabel.Visibility = Visibility.Hidden;
                        continueButton.IsEnabled = true;
                        break;
                    case PathState.Correct:
                        errorLabel.Visibility = Visibility.Hidden;
                        continueButton.IsEnabled = true;
                        break;
                    case PathState.Incorrect:
                        errorLabel.Content = "无效路径";
                        errorLabel.Visibility = Visibility.Visible;
                        continueButton.IsEnabled = false;
                        break;
                    case PathState.NotEnoughMemory:
                        errorLabel.Content = "磁盘虚拟内存不足";
                        errorLabel.Visibility = Visibility.Visible;
                        continueButton.IsEnabled = false;
                        break;
                }
            }
        }

        public void Pause() { }

        public void Continue() { }

        /// <summary>
        /// Runs each time the page is shown and resets to the default path. The text is set before
        /// the service is fetched, so the TextChanged validation is skipped, hence the explicit
        /// call at the end. The button is disabled first, so it stays off unless the default is
        /// accepted.
        /// </summary>
        public void Prepare(object param = null)
        {
            errorLabel.Visibility = Visibility.Hidden;
            PathTextBox.Text = @"C:\Program Files\CyneRex";
            service = PathValidationService.GetInstance();
            continueButton.IsEnabled = false;
            PathValidation();
        }
    }
}
