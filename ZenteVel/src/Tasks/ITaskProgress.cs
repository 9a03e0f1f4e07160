/*
 * Declares whether a task reports progress, and its current value.
 */
namespace ZenteVel.Tasks
{
    public interface ITaskProgress
    {
        bool HasProgress();

        int GetProgress();
    }
}
