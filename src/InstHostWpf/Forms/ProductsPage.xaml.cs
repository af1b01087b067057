/*
 * Lists what the installer can do with the current product and records the choice in the shared
 * instruction before navigating. It offers one install row unless only updates of an old version
 * are allowed, plus one update row per other installed product. In silent mode PageControl runs
 * DoWork, which makes the choice through SilentInstallerService without user input.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using InstInterface;
using InstHostWpf.Services;
using SupportLib;
using System.Windows.Media;

namespace InstHostWpf.Forms
{
    public partial class ProductsPage : Page, IPage
    {
        private PageControl control;
        public ProductsPage()
        {
            InitializeComponent();
            this.title.Text = "选择安装选项";
            this.continueButton.Content = "继续";
        }
        public ProductsPage(PageControl control) : this()
        {
            this.control = control;
        }
        public void DoWork()
        {
            // Runs on a worker thread started by PageControl. The updated product, status and next
            // page all come from SilentInstallerService; when it reports an error nothing is
            // changed and no navigation happens.
            if (SilentInstallerService.IsSilentMode)
            {
                var cp = InstructionLoader.GetInstance().product;
                var prod = SilentInstallerService.GetUpdatedProduct(InstructionLoader.GetInstance().OtherProducts, new Version(cp.ProductDescription.Version), out ProductInstructionStatusEnum mode, out PageName pn);
                if (!SilentInstallerService.HasError)
                {
                    cp.UpdatedProduct = prod;
                    cp.Status = mode;
                    control.NextPage(pn);
                }
            }
        }
        public bool IsWorkNeeded()
        {
            return SilentInstallerService.IsSilentMode;
        }
        /// <summary>
        /// Добавляет список действий, которые можно сделать для какого-либо(некоторых - формат определяется при вызове для раздельных продуктов) продукта
        /// </summary>
        /// <param name="action">Действие: обновить или установить</param>
        /// <param name="product">Продукт</param>
        /// <param name="version">Версия. Если не обновление, то 1.0.0.0 </param>
        public void CreateSingleProduct(ItemType action, ProductDescription product, string version = "1.0.0.0")
        {
            ListItemsContainer item = new ListItemsContainer(action, product, version);
            this.Products.Items.Add(item);
        }
        /// <summary>
        /// Обработка кнопки продолжить
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Параметры события</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Without a selection the click does nothing.
            ListItemsContainer item = this.Products.SelectedItem as ListItemsContainer;
            if (item != null)
            {
                // Install rows go to the path page; any other row is treated as an update, stores
                // that row's product as UpdatedProduct and requires login first.
                if (item.Type == ItemType.Install)
                {
                    InstructionLoader.GetInstance().product.Status = ProductInstructionStatusEnum.InstallProduct;
                    control.NextPage(PageName.InstallPathPage);
                }
                else
                { 
                    InstructionLoader.GetInstance().product.Status = ProductInstructionStatusEnum.UpdateOnlyModeAuth;
                    InstructionLoader.GetInstance().product.UpdatedProduct = item.Product;
                    control.NextPage(PageName.LoginPage);
                }
            }
        }
        #region IPage
        public void Pause()
        { 
            
        }
        public void Continue()
        { 
            
        }
        /// <summary>
        /// Подготавливает страницу к отображению. Она создает список из действий для продукта, его возможных обновлений и вставляет в список
        /// </summary>
        /// <param name="param">По умолчанию null(Не использовался)</param>
        public void Prepare(object param = null)
        {
            // Rows are rebuilt on every showing, so returning to the page does not duplicate them.
            this.Products.Items.Clear();
            IProductInstallInstruction instruction = InstructionLoader.GetInstance().product;
            if (!instruction.OnlyUpdateOldVersion) 
            {
                CreateSingleProduct(ItemType.Install, instruction.ProductDescription);
            }
            List<ProductDescription> other = InstructionLoader.GetInstance().OtherProducts;
            // Every update row shows the version of the product being installed as its target
            // version.
            string newVersion = InstructionLoader.GetInstance().product.ProductDescription.Version;
            foreach(ProductDescription product in other)
            {
                CreateSingleProduct(ItemType.Update, product, newVersion);
            }
            // Preselects the first update row: its index equals the row count minus the update
            // count, so 1 install plus 2 updates gives 3 - 2 = 1, and without an install row 2 - 2
            // = 0. With no updates nothing is preselected.
            if (other.Count > 0)
            {
                Products.SelectedIndex = Products.Items.Count - other.Count;
            }
            Products.Focus();
        }

        private void Products_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rows entering the selection get white text and the selected path brush; rows leaving
            // it go back to black and the normal path brush.
            for (int i = 0; i < e.AddedItems.Count; i++)
            {
                ListItemsContainer container = e.AddedItems[i] as ListItemsContainer;
                if (container != null)
                {
                    container.SetColor(Brushes.White, true);
                }
            }
            for (int i = 0; i < e.RemovedItems.Count; i++)
            {
                ListItemsContainer container = e.RemovedItems[i] as ListItemsContainer;
                if (container != null)
                {
                    container.SetColor(Brushes.Black, false);

                }
            }
        }
        #endregion
    }
}
