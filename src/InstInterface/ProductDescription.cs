/*
 * Settable description of one product build: name, locale, version, maker, install folder, build
 * data, size and type id. ToString joins Name and Version with one space, and a null part just
 * leaves that side empty.
 */
namespace InstInterface
{
    using System;

    public class ProductDescription
    {
        public string Name { get; set; }

        public string Locale { get; set; }

        public string Version { get; set; }

        public string Manufacturer { get; set; }

        public string InstallDir { get; set; }

        public DateTime BuildDate { get; set; }

        public string BuildId { get; set; }

        public long ProductSize { get; set; }

        public int TypeID { get; set; }

        public override string ToString()
        {
            return this.Name + " " + this.Version;
        }
    }
}
