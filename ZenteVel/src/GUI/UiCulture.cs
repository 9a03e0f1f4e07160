using ZenteVel.Culture;

namespace ZenteVel.GUI
{
    /// <summary>
    /// UI source to allow the CultureSource to prompt the user.
    /// </summary>
    public class UiCulture
    {
        // Private
        private ICultureSource _CultureSrc;
        private IUiPrompt _UiPrompt;

        /// <summary>
        /// Pairs a culture source with the prompt it can use to ask the user. Both are stored as
        /// given, without null checks.
        /// </summary>
        public UiCulture(ICultureSource CultureSource, IUiPrompt UiPrompt)
        {
            _CultureSrc = CultureSource;
            _UiPrompt = UiPrompt;
        }

        // Public Properties
        ///////////////////////////////////////////////////////////////////////
        public ICultureSource CultureSource
        {
            get { return _CultureSrc; }
        }

        public IUiPrompt UiPromptSrc
        {
            get { return _UiPrompt; }

        }
    }
}
