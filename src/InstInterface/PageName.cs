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
        UpdatePage,
        InstallationPage,
        SuccessPage,
        ErrorPage,
        Repair,

        Software = SoftwareInspectionPage,
        SelectPath = InstallPathPage,
        EAPage = ExternalAssembliesPage,
        Login = LoginPage,
        Authorization = LoginPage,
        Options = LoginPage,
        Registration = RegistrationPage,
        License = LicensePage,
        Update = ProductsPage,
        Uninstallation = UpdatePage,
        Install = InstallationPage,
        Making = InstallationPage,
        Definition = InstallationPage,
        Summary = SuccessPage,
        Error = ErrorPage
    }
}
