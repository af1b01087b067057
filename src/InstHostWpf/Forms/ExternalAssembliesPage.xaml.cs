/*
 * Lets the user pick an existing installation's external-assemblies folder to copy into the new
 * version, or choose not to copy anything. Prepare puts a "do not copy" entry first. It then scans
 * the vendor registry tree, going through locale, product and version subkeys, and adds each
 * non-empty Progs\ExternalAssemblies folder found under an InstallDir. In silent mode it skips the
 * scan and continues at once. Button_Click stores the chosen path on the loaded product
 * instruction, then moves to the login page for demo-with-license products and to installation
 * otherwise.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using InstInterface;
using InstHostWpf.Services;

namespace InstHostWpf.Forms
{
    public partial class ExternalAssembliesPage : Page, IPage
    {
        private PageControl control;
        /// <summary>
        /// Sentinel entry text that Button_Click compares against the selection to mean "copy
        /// nothing"; as the first item it is also the default.
        /// </summary>
        private const string DO_NOT_COPY_ITEM = "请勿复制";

        public ExternalAssembliesPage()
        {
            InitializeComponent();
            title.Text = "选择外部组件的文件夹";
            continueButton.Content = "继续";
            messageLabel.Text = "选择在已安装版本中使用外部组件时应复制的文件夹";
        }

        public ExternalAssembliesPage(PageControl control) : this()
        {
            this.control = control;
        }

        public void Continue()
        {
        }

        public void DoWork()
        {
        }

        public bool IsWorkNeeded()
        {
            return false;
        }

        public void Pause()
        {
        }

        public void Prepare(object param = null)
        {
            try
            {
                Folders.Items.Clear();
                Folders.Items.Add(DO_NOT_COPY_ITEM);
                // Preselecting the first entry guarantees Button_Click finds a selection,
                // including in silent mode.
                Folders.SelectedItem = Folders.Items[0];
                if (SilentInstallerService.IsSilentMode)
                {
                    // Silent mode proceeds with the default entry, so no old folder is recorded.
                    Button_Click(this, new RoutedEventArgs());
                    return;
                }
                foreach (RegistryKey keyLocale in RegistryActions.GetSubKeys(Registry.CurrentUser.OpenSubKey("Software\\CyneRex")))
                {
                    foreach (RegistryKey keyProduct in RegistryActions.GetSubKeys(keyLocale))
                    {
                        foreach (RegistryKey keyVersion in RegistryActions.GetSubKeys(keyProduct))
                        {
                            // A separate try for each version means one unreadable folder is
                            // logged and skipped without stopping the rest of the scan.
                            try
                            {
                                // For example, InstallDir C:\App gives
                                // C:\App\Progs\ExternalAssemblies\.
                                string externalAssembliesPath = keyVersion?.GetValue("InstallDir")?.ToString() + "\\Progs\\ExternalAssemblies\\";
                                if (Directory.Exists(externalAssembliesPath))
                                {
                                    // A folder is offered only if it holds at least one file at
                                    // any depth or at least one subdirectory.
                                    if (Directory.GetFiles(externalAssembliesPath, "*.*", SearchOption.AllDirectories).Length > 0 || Directory.GetDirectories(externalAssembliesPath).Length > 0)
                                        Folders.Items.Add(externalAssembliesPath);
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Write($"Не удалось получить информацию о содержимом папки внешних сборок для версии {keyVersion}", ex);
                            }
                        }
                    }
                }
                Folders.Focus();
            }
            catch (Exception ex)
            {
                // If anything else fails, the error is logged and the page is skipped, navigating
                // the same way as the continue button would with the default choice.
                Logger.WriteE("准备选择扩展组件时出错。信息：" + ex.Message + " StackTrace: " + ex.StackTrace);
                // Continue on error
                if (InstructionLoader.GetInstance().product.GetCustomParam("IsDemoWithLicense") == "true")
                    control.NextPage(PageName.LoginPage);
                else
                    control.NextPage(PageName.InstallationPage);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            IProductInstallInstruction product = InstructionLoader.GetInstance().product;
            string externalAssembliesPath = Folders.SelectedItem.ToString();
            // Choosing the sentinel leaves OldExternalAssembliesPath as it was.
            if (externalAssembliesPath != DO_NOT_COPY_ITEM)
                product.OldExternalAssembliesPath = externalAssembliesPath;
            if (product.GetCustomParam("IsDemoWithLicense") == "true")
                control.NextPage(PageName.LoginPage);
            else
                control.NextPage(PageName.InstallationPage);
        }

        /// <summary>
        /// Newly selected entries turn white and deselected ones black; only ListItemsContainer
        /// entries react, so the plain strings added by Prepare are left alone.
        /// </summary>
        private void Folders_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            for (int i = 0; i < e.AddedItems.Count; i++)
            {
                if (e.AddedItems[i] is ListItemsContainer container)
                {
                    container.SetColor(Brushes.White, true);
                }
            }
            for (int i = 0; i < e.RemovedItems.Count; i++)
            {
                if (e.RemovedItems[i] is ListItemsContainer container)
                {
                    container.SetColor(Brushes.Black);
                }
            }
        }

    }
}
