using ZenteVel.Memory;
using ZenteVel.Setting;

namespace ZenteVel.Tasks
{
    /// <summary>
    /// Use to get information look at previous task
    /// </summary>
    public interface ITaskData
    {
        /// <summary>
        /// Call this before GetOutputDs, since the previous task might not have produced a memory
        /// image.
        /// </summary>
        bool IsDsAvailable();

        /// <summary>
        /// Gets the settings from the previously completed task.
        /// </summary>
         Mem GetOutputDs();

        /// <summary>
        /// Call this before GetSettings for the same reason.
        /// </summary>
        bool IsSettingsAvailable();

        /// <summary>
        /// Gets the settings from the previously completed task.
        /// </summary>
        Settings GetSettings();
    }
}
