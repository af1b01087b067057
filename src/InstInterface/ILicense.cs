/*
 * Marker interface with no members; license objects are collected in an instruction's Licenses
 * list.
 */
namespace InstInterface
{
    public interface ILicense
    {
    }
}
