/*
 * Outcomes of checking an install path; Correct is the default value 0.
 */
namespace InstHostWpf.Services
{
    public enum PathState
    {
        Correct,
        FolderNotFound,
        Incorrect,
        NotEnoughMemory
    }
}
