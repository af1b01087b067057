/*
 * Owns every installer page, keyed by PageName, and switches the installation window between them.
 * Navigation requests are put on a DefaultEventQueue, and each queued step makes the target the
 * CurrentPage, places it in the window through the window's dispatcher and prepares it through its
 * own dispatcher. If the page asks for it, DoWork is then started on a worker thread. Which pages
 * exist depends on custom parameters of the product instruction loaded while the pages are built.
 */
using InstGlobal.Queues;
using InstHostWpf.Services;
using InstInterface;
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using SupportLib;
using System.Threading.Tasks;
using InstHostWpf.Forms;
using System.Windows.Controls;

namespace InstHostWpf
{
    public class PageControl
    {
        #region Поля и свойства
        private Dictionary<PageName, IPage> pages;
        private InstallationWindow parent;
        /// <summary>
        /// Dispatcher of the current page, set by SetCurrentPage before each use in NextPage.
        /// </summary>
        private Dispatcher dispatcher;
        private Dispatcher windowDispatcher;
        /// <summary>
        /// Both NextPage and ErrorPage go through this queue instead of switching pages directly.
        /// </summary>
        private DefaultEventQueue nextPageEventQueue;
        #endregion
        #region Свойства
        public IPage CurrentPage { get; private set; }
        public PageName CurrentPageName { get; private set; }        
        public IProductInstallInstruction CurrentProduct { get; private set; }
        #endregion
        #region Методы
        /// <summary>
        /// Конструктор для окна установщика
        /// </summary>
        /// <param name="parent">Окно установщика, которое будет содержать страницы</param>
        public PageControl(InstallationWindow parent, Dispatcher dispatcher)
        {
            this.parent = parent;
            this.windowDispatcher = dispatcher;            
            try
            {
                Logger.Write("初始化页面");
                pages = new Dictionary<PageName, IPage>();
                AddPages();
            }
            catch (Exception e)
            {
                Logger.Write("初始化页面出错", e);
                ExitWithError();
            }
            // The queue is created only after the pages exist, and the welcome page is the first
            // request put on it.
            nextPageEventQueue = new DefaultEventQueue("NextPageEventQueue", 30);
            NextPage(PageName.WelcomePage);
        }

        /// <summary>
        /// Переходит к странице, которая указана в параметре
        /// </summary>
        /// <param name="page">Страница</param>
        /// <param name="addParam">Параметр, который мы передаем на эту страницу. Не может быть null, если он необходим</param>
        public void NextPage(PageName page, object addParam = null)
        {
            Logger.Write("转到页面" + page.ToString());
            this.nextPageEventQueue.Enqueue(() =>
            {
                // ErrorPage is skipped here; error navigation must use the ErrorPage method, which
                // also passes the error details.
                if (page != PageName.ErrorPage)
                {
                    this.SetCurrentPage(page);
                    this.windowDispatcher.Invoke(() =>
                    {
                        this.parent.Content = this.CurrentPage;
                    });
                    // Prepare runs after the page is shown in the window, and DoWork starts only
                    // after Prepare returns.
                    this.dispatcher.Invoke(() =>
                    {
                        this.CurrentPage.Prepare(addParam);
                    });
                    // The page is kept in a local so the worker task uses the page it was started
                    // for even if CurrentPage changes.
                    IPage currentPage = this.CurrentPage;
                    if (currentPage.IsWorkNeeded())
                    {
                        Task.Run(() => { currentPage.DoWork(); });
                    }
                }
            });            
        }

        /// <summary>
        /// Переходит к странице с ошибкой, которая указана в параметре
        /// </summary>
        /// <param name="sender">Страница перехода</param>
        /// <param name="info">Параметры ошибки, необходимые странице. Не может быть null</param>
        public void ErrorPage(PageName sender, ErrorPageInfo info)
        {
            this.nextPageEventQueue.Enqueue(() =>
            {
                this.SetCurrentPage(PageName.ErrorPage);
                IPage page = this.CurrentPage;                
                // Unlike NextPage, this path calls ResetState and SetError instead of Prepare.
                if (page is ErrorPage errorPage)
                {
                    this.windowDispatcher.Invoke(() =>
                    {
                        this.parent.Content = errorPage;
                    });
                    errorPage.ResetState();
                    errorPage.SetError(info, sender);
                    if (page.IsWorkNeeded())
                    {
                        Task.Run(() => { page.DoWork(); });
                    }
                }
            });            
        }
        #region Приватные методы

        private void AddPages()
        {                
            // InstallationPage is created first because it is passed to LoadSoftInstructions as
            // the instruction processor; the product instruction read just after, and the pages
            // built later, depend on that load.
            pages.Add(PageName.InstallationPage, new InstallationPage(this));
            try
            {
                Logger.Write("载入指令");
                InstructionLoader.GetInstance().LoadSoftInstructions(pages[PageName.InstallationPage] as IProductInstallInstructionProcessor);
            }
            catch (Exception e)
            {
                Logger.Write("载入操作说明出错", e);
                parent.Close();
            }            
            this.CurrentProduct = InstructionLoader.GetInstance().product;            
            pages.Add(PageName.WelcomePage, new WelcomePage(this));            
            pages.Add(PageName.SoftwareInspectionPage, new SoftwareInspectionPage (this)); 
            pages.Add(PageName.InstallPathPage, new InstallPathPage(this)); 
            pages.Add(PageName.ExternalAssembliesPage, new ExternalAssembliesPage(this));         
            pages.Add(PageName.SuccessPage, new SuccessPage(this));
            pages.Add(PageName.ErrorPage, new ErrorPage(this));
            // IsFreeDemo set to true adds no login, registration or product pages. Otherwise
            // IsDemoWithLicense set to true picks the demo login and registration pages and flags
            // the authorization service, and any other value adds the full set with products,
            // license and uninstall pages.
            if (this.CurrentProduct.GetCustomParam("IsFreeDemo") != "true")
            {
                if (this.CurrentProduct.GetCustomParam("IsDemoWithLicense") == "true")
                {
                    pages.Add(PageName.RegistrationPage, new RegistrationPageDemo(this));
                    pages.Add(PageName.LoginPage, new LoginPageDemo(this));                    
                    InstHostWpf.Services.AuthorizationService.GetInstance().DemoWithLicense = true;
                }
                else
                {
                    pages.Add(PageName.RegistrationPage, new RegistrationPageDemo (this));            
                    pages.Add(PageName.ProductsPage, new ProductsPage (this)); 
                    pages.Add(PageName.LoginPage, new LoginPage(this)); 
                    pages.Add(PageName.LicensePage, new LicensePage(this));
                    pages.Add(PageName.UninstallOptions, new UninstallOptions(this));
                }
            }
        }
        private void SetCurrentPage(PageName page)
        {
            // In silent mode any move to or from the error page is reported to
            // SilentInstallerService.ExitWithError before the switch.
            if (InstInterface.SilentInstallerService.IsSilentMode)
            {
                if (this.CurrentPageName == PageName.ErrorPage || page == PageName.ErrorPage)
                {
                    InstInterface.SilentInstallerService.ExitWithError("Произошёл переход на ErrorPage.", false);
                }
            }
            Logger.Write("到页面:" + page.ToString());
            // Looking up a page that AddPages did not register throws KeyNotFoundException.
            this.CurrentPage = pages[page];
            this.dispatcher = (pages[page] as Page).Dispatcher;
            this.CurrentPageName = page;
        }
        #endregion
        /// <summary>
        /// Выходит из установщика, если произошла критическая ошибка
        /// </summary>
        public void ExitWithError()
        {
            // Closes the window and then ends the process with exit code 1.
            this.parent.Close();
            System.Environment.Exit(1);
        }
        #endregion
    }    
}
