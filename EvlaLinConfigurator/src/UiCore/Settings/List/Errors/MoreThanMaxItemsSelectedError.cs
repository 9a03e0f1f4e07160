using System.Collections.Generic;
using ZenteVel.Culture;

namespace EvlaLinConfigurator.UiCore.Settings.List.Errors
{
    /// <summary>
    /// ListSetting error to indicate that a list setting has more items selected than a specified maximum.
    /// </summary>
    public class MoreThanMaxItemsSelectedError : IListSettingError
    {
        #region fields
        
        private int _NumOfItemsSelected;
        
        private int _NumOfSelctionsAllowed;
        #endregion

        #region constructor

        /// <summary>
        /// A constructor which assigns the selected and allowed item counts for the error.
        /// </summary>
        public MoreThanMaxItemsSelectedError(int NumItemsSelcted, int MaxSelectionsAllowed)
        {
            // The counts are stored as given and never checked, so the caller must make sure the
            // selected count is above the maximum allowed.
            _NumOfItemsSelected = NumItemsSelcted;
            _NumOfSelctionsAllowed = MaxSelectionsAllowed;
        }
        #endregion

        #region properties
        
        public int NumOfItemsSelected { get { return _NumOfItemsSelected; } }
        
        public int NumOfSelctionsAllowed { get { return _NumOfSelctionsAllowed; } }
        
        /// <summary>
        /// returns the severity Err type of the error.
        /// </summary>
        public ErrorType Err { get { return ErrorType.Failure; } }
        #endregion

        #region public methods

        /// <summary>
        /// Empty method for the ApplyCulture.
        /// </summary>
        /// <param name="Culture">A culture source for obtaining the culture string values needed to build
        /// the warning message.</param>
        public void SetCulture(ICultureSource Culture)
        {
            // No specific behavior here.
        }
        #endregion
    }
}
