/*
 * Lets the user choose one of the licenses offered by AuthorizationService and decide whether to
 * activate it for this machine, then requests it. Prepare fills the list and preselects the
 * lowest-cost entry. Button_Click fetches the chosen license and goes to installation on success,
 * or to the error page, whose recovery button returns to the login page. In silent mode
 * IsWorkNeeded is true, and DoWork replays the choice from SilentInstallerService settings and
 * then calls Button_Click.
 */
using InstHostWpf.Services;
using InstInterface;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace InstHostWpf.Forms
{
    public partial class LicensePage : Page, IPage
    {
        private PageControl control;

        public LicensePage()
        {
            InitializeComponent();
            title.Text = "选择授权";
            continueButton.Content = "继续";
            messageLabel.Text = "选择要激活硬件的授权";
        }

        public LicensePage(PageControl control) : this()
        {
            this.control = control;
        }

        public void Continue()
        {

        }

        public void DoWork()
        {
            // Runs on the UI thread because it reads and changes the list and the checkbox.
            Dispatcher.Invoke(new Action(() => 
            {
                activateHardware.IsChecked = SilentInstallerService.ActivateHardware;
                // Without a SaleID the cheapest entry preselected by Prepare is kept.
                if (!string.IsNullOrEmpty(SilentInstallerService.SaleID))
                {
                    object foundElement = null;
                    foreach (var licenseItem in Licenses.Items)
                    {
                        if (licenseItem is ListItemsContainer container)
                        {
                            if (container.License.Sale.Id == SilentInstallerService.SaleID)
                            {
                                foundElement = licenseItem;
                                break;
                            }
                        }
                    }
                    if (foundElement != null)
                        Licenses.SelectedItem = foundElement;
                    else
                    {
                        // A requested sale that is not on offer ends the silent run instead of
                        // falling back to the default; the return skips Button_Click.
                        SilentInstallerService.ExitWithError($"Лицензия с SaleId \"{SilentInstallerService.SaleID}\" не найдена.", false);
                        return;
                    }
                }
                Button_Click(this, new RoutedEventArgs());
            }));
        }

        public bool IsWorkNeeded()
        {
            return SilentInstallerService.IsSilentMode;
        }

        public void Pause()
        {

        }

        public void Prepare(object param = null)
        {
            Licenses.Items.Clear();
            // A separate list is sorted only to pick the default, so the displayed items keep the
            // order the service returned.
            var sorted = new List<ListItemsContainer>();
            foreach (var item in AuthorizationService.GetInstance().Accessibilities)
            {
                var container = new ListItemsContainer(item);
                sorted.Add(container);
                Licenses.Items.Add(container);
            }
            // Ascending by Cost; for example, costs 30, 10 and 20 sort to 10, 20, 30, and the
            // cost-10 entry becomes selected.
            sorted.Sort((item1, item2) => item1.License.Cost - item2.License.Cost);
            Licenses.SelectedItem = sorted[0];
            Licenses.Focus();
            sorted.Clear();
            activateHardware.Content = "激活此计算机的授权（" +
                                       Environment.MachineName + "）";
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var selectedLicense = (Licenses.SelectedItem as ListItemsContainer).License;
            // Unchecked gives false; an indeterminate (null) state counts as true.
            selectedLicense.Sale.NeedActivate = activateHardware.IsChecked ?? true;
            AuthorizationService.GetInstance().GetLicenses(selectedLicense);
            // GetLicenses reports its outcome through the service's ErrorCode, so that code is
            // read right after the call.
            if (AuthorizationService.GetInstance().ErrorCode == SupportLib.ErrCode.None)
            {
                control.NextPage(PageName.InstallationPage);
                return;
            }
            // IsRepeatable with no custom action makes the error page's recovery button navigate
            // to LoginPage.
            control.ErrorPage(PageName.LoginPage, new ErrorPageInfo
            {
                IsRepeatable = true,
                Message = "授权信息未获取",
                Title = "获取授权信息出错"
            });
        }

        private void Licenses_SelectionChanged(object sender, SelectionChangedEventArgs e)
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
