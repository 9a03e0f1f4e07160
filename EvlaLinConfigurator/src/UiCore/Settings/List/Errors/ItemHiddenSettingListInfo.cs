using System.Collections.Generic;
using ZenteVel.Culture;

namespace EvlaLinConfigurator.UiCore.Settings.List.Errors
{
    /// <summary>
    /// ListSetting error to indicate that a list setting item has been hidden by selecting another item
    /// for the same category.
    /// </summary>
    public class ItemHiddenSettingListInfo : IListSettingError
    {
        #region fields

        private string _listItemKey;
        #endregion
        
        #region constructor

        /// <summary>
        /// A constructor which sets the fields.
        /// </summary>
        public ItemHiddenSettingListInfo(string listItemKey)
        {
            _listItemKey = listItemKey;
        }
        #endregion

        #region properties

        /// <summary>
        /// Returns the key of the newly hidden item.
        /// </summary>
        public string HiddenItem { get { return _listItemKey; } }
        
        /// <summary>
        /// returns the severity Err type of the error.
        /// </summary>
        public ErrorType Err { get { return ErrorType.Info; } }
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
