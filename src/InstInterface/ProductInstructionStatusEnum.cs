namespace InstInterface
{
    public enum ProductInstructionStatusEnum
    {
        InstallProduct,
        UpdateProduct,
        UpdateOnlyModeAuth,
        WaitAuth,
        Delete,

        INST_ACTION_NEW_INSTALL = InstallProduct,
        FirstInstall = InstallProduct,
        NotInstalled = InstallProduct,
        INST_ACTION_RETRY_LAST_INSTALL = UpdateProduct,
        Unknown = UpdateProduct,
        INST_ACTION_UPDATE = UpdateOnlyModeAuth,
        Update = UpdateOnlyModeAuth,
        INST_ACTION_UNINSTALL = Delete,
        DeleteWork = Delete
    }
}
