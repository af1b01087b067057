/*
 * Page identifiers passed to navigation calls such as NextPage; values run from 0 upward in
 * declared order, WelcomePage being 0.
 */
namespace InstInterface
{
    public enum PageName
    {
        WelcomePage,
        SoftwareInspectionPage,
        ProductsPage,
        InstallPathPage,
        ExternalAssembliesPage,
        LoginPage,
        RegistrationPage,
        LicensePage,
        UninstallOptions,
        InstallationPage,
        SuccessPage,
        ErrorPage,
        Repair
    }
}
