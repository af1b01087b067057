/*
 * Contract a wizard page implements: work check, work step, preparation, pause and resume.
 */
namespace InstHostWpf
{
    public interface IPage
    {
        bool IsWorkNeeded();

        void DoWork();

        void Prepare(object param = null);

        void Pause();

        void Continue();
    }
}
