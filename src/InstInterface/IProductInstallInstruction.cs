/*
 * Contract a product installer implements: it exposes the product description and requirements,
 * performs Install and Uninstall, and reports progress and outcome through the assigned
 * InstructionProcessor. Status and UpdatedProduct decide whether an install replaces an older
 * version. Custom parameters are free-form name/value pairs.
 */
namespace InstInterface
{
    using System.Collections.Generic;

    using InstInterface.Requirements;

    public interface IProductInstallInstruction
    {
        ProductDescription ProductDescription { get; }

        ProductInstructionStatusEnum Status { get; set; }

        ProductDescription UpdatedProduct { get; set; }

        bool OnlyUpdateOldVersion { get; }

        IProductInstallInstructionProcessor InstructionProcessor { get; set; }

        List<ILicense> Licenses { get; }

        bool UninstallIsDeleteFromAppData { get; set; }

        bool UninstallIsDeleteFromProgramFiles { get; set; }

        string OldExternalAssembliesPath { get; set; }

        string SaleId { get; set; }

        string GetCustomParam(string name);

        void AddCustomParam(string name, string value);

        List<ProductRequirement> GetRequirements();

        void Install(string installPath);

        void Uninstall();
    }
}
