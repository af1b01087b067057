/*
 * Status values for a product instruction, from InstallProduct at 0 to Delete at 4.
 */
namespace InstInterface
{
    public enum ProductInstructionStatusEnum
    {
        InstallProduct,
        UpdateProduct,
        UpdateOnlyModeAuth,
        WaitAuth,
        Delete
    }
}
