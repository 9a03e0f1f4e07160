using System.Threading;
using System.Threading.Tasks;

namespace ZenteVel
{
    /// <summary>
    /// Used to store the threading context of the UI thread.  This context can be used to invokd UI work from secondary threads.
    /// </summary>
    public class UiContext
    {
        private static TaskScheduler m_Current;
        private static SynchronizationContext _Context;
        private static bool _IsInit;

        /// <summary>
        /// Gets the UI TaskScheduler.
        /// </summary>
        public static TaskScheduler CurrentSch
        {
            get { return m_Current; }
            private set { m_Current = value; }
        }

        /// <summary>
        /// Gets the UI SynchronizationContext.
        /// </summary>
        public static SynchronizationContext CurrentContext
        {
            get { return _Context; }
        }

        /// <summary>
        /// Runs the initialization routine.
        /// </summary>
        /// <remarks>You do not need to call this routine if you derive your UI class from Form or are using the latest ASP.NET with the default SynchronizationContext.  This is currently only important if you are using Blazor in a .NET Context.</remarks>
        public static void Initialize()
        {
            // Only the first call captures state, so the thread that calls Initialize first
            // decides which context is used from then on.
            if (!_IsInit)
            {
                // Reuses the thread's existing context when it has one, so only a thread with none
                // gets a plain SynchronizationContext installed.
                if (SynchronizationContext.Current == null) SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
                _Context = SynchronizationContext.Current;
                // FromCurrentSynchronizationContext reads the context set just above, so this has
                // to stay after the SetSynchronizationContext step.
                CurrentSch = TaskScheduler.FromCurrentSynchronizationContext();
                _IsInit = true;
            }
        }

        /// <summary>
        /// Gets if the context has been setup.
        /// </summary>
        public static bool IsInit
        {
            get { return _IsInit; }
        }

    }
}
