/*
 * Wizard page that checks the current product's requirements, then routes to the next page
 * according to the installation instruction. The constructor registers the product with the
 * requirement service and hands it a Defined callback. That callback records each unavailable
 * requirement in messages and clears isSuccess. DoWork calls Define, picks the next page, and
 * either moves on or shows a repeatable error page with a skip button. Prepare resets both
 * isSuccess and messages, but DoWork clears only messages, so a failure stays recorded until
 * Prepare runs.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using InstHostWpf.Services;
using InstInterface;
using InstInterface.Requirements;
using System.Windows;
using SupportLib;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Interaction logic for SoftwareInspectionPage.xaml
    /// </summary>
    public partial class SoftwareInspectionPage : Page, IPage
    {
        private bool isSuccess = true;

        private PageControl control;

        private PageName id;

        private RequirementService service;

        private List<MessageStruct> messages;

        private SoftwareInspectionPage()
        {
            InitializeComponent();
            title.Text = "准备安装程序";
        }
        public SoftwareInspectionPage(PageControl control) : this()
        {
            this.control = control;
            id = PageName.SoftwareInspectionPage;
            messages = new List<MessageStruct>();
            service = RequirementService.GetInstance();
            var instruction = InstructionLoader.GetInstance().product;
            service.Soft = new List<IProductInstallInstruction>{instruction};
            // Callback stored on the service; when invoked, each unavailable requirement adds its
            // warning text and external link to the list shown on the error page.
            service.Defined = () =>
            {
                var requirements = service.Requirements;
                foreach (ProductRequirement requirement in requirements)
                {
                    if (!requirement.IsAvailable)
                    {
                        isSuccess = false;
                        messages.Add(new MessageStruct
                        {
                            Message = requirement.WarningText,
                            ExternalLink = requirement.ExternalLink
                        });
                    }
                }
            };
        }

        public void DoWork()
        {
            
            messages.Clear();
            service?.Define();
            var instruction = InstructionLoader.GetInstance().product;
            // Branches are checked in order, so the free-demo parameter matters only when the
            // status is neither update-only nor install; for example, a Delete instruction with
            // IsFreeDemo set to true goes to the installation page, not the uninstall options.
            PageName nextPage = PageName.ProductsPage;
            if (instruction.Status == ProductInstructionStatusEnum.UpdateOnlyModeAuth)
            {
                nextPage = PageName.ProductsPage;
            }
            else if (instruction.Status == ProductInstructionStatusEnum.InstallProduct)
            {
                nextPage = PageName.InstallPathPage;
            }
            else if (instruction.GetCustomParam("IsFreeDemo") == "true")
            {
                nextPage = PageName.InstallationPage;
            }
            else if (instruction.Status == ProductInstructionStatusEnum.Delete)
            {
                nextPage = PageName.UninstallOptions;
            }
            else if (instruction.Status == ProductInstructionStatusEnum.UpdateProduct)
            {
                nextPage = PageName.LoginPage;
            }
            if (isSuccess)
            {
                if (nextPage != PageName.Repair)
                {
                    control.NextPage(nextPage, null); return;
                }
            }
            else
            {
                control.ErrorPage(id, new ErrorPageInfo
                {
                    Title = "硬件验证出错",
                    IsManyMessages = true,
                    IsRepeatable = true,
                    Messages = messages,
                    AdditionalButtonName = "跳过",
                    AdditionalButtonAction = (o, args) => control.NextPage(nextPage),
                });
            }
        }

        public bool IsWorkNeeded()
        {
            return true;
        }

        public void Pause()
        {
        }

        public void Continue()
        {
        }

        public void Prepare(object param = null)
        {
            isSuccess = true;
            messages.Clear();
        }
    }    
}
