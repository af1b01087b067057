// Stand-in for the vendor's account and licence server client, which is not to be had: it holds only
// the members the installer calls and always refuses (no user, sale or licence is ever granted).
namespace SupportLib
{
    using System.Collections.Generic;

    public class SaleDescription
    {
        public string Id { get; set; }

        public bool NeedActivate { get; set; }

        public List<HardwareDescription> HardwareList { get; set; } = new List<HardwareDescription>();
    }

    public class HardwareDescription
    {
    }

    public class SaleHardwareAccessibility
    {
        public SaleDescription Sale { get; set; }

        public int Cost { get; set; }

        public override string ToString()
        {
            return this.Sale?.Id + " (" + this.Cost + ")";
        }
    }
}
