// Stand-in for the vendor's account and licence server client, which is not to be had: it holds only
// the members the installer calls and always refuses (no user, sale or licence is ever granted).
namespace SupportLib
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;

    public static class EnumSupport
    {
        public static string GetEnumDescription(this Enum value)
        {
            var description = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(field => field.GetValue(null).Equals(value))
                .SelectMany(field => field.GetCustomAttributes<DescriptionAttribute>())
                .FirstOrDefault();
            return description?.Description ?? value.ToString();
        }
    }
}
