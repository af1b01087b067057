/*
 * Abstract base for one prerequisite: subclasses implement Define, while callers read its settable
 * flags, warning text and link.
 */
namespace InstInterface.Requirements
{
    public abstract class ProductRequirement
    {
        public bool IsAvailable { get; set; }

        public bool NoAddSoftware { get; set; }

        public bool BreakProcess { get; set; }

        public bool NeedReboot { get; set; }

        public string WarningText { get; set; }

        public string ExternalLink { get; set; }

        public abstract void Define();
    }
}
