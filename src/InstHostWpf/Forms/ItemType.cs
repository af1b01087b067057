/*
 * Names three item kinds, valued 0, 1 and 2 in declared order.
 */
namespace InstHostWpf.Forms
{
    public enum ItemType
    {
        Install,
        Update,
        License
    }
}
