using System.Collections.Generic;
using ZenteVel.Culture;

namespace EvlaLinConfigurator.UiCore.Settings.List.Errors
{
    /// <summary>
    /// ListSetting warning to indicate that a list item is already selected in a list.
    /// </summary>
    public class ItemAlreadySelectedWarn : IListSettingError
    {
        #region fields

        private string _SelectedItemKey;
        private string _SelectedListKey;

        private ICultureSource _CultureSrc;
        #endregion
        
        #region constructor

        /// <summary>
        /// A constructor which assigns the selected item and list keys for the warning.
        /// </summary>
        public ItemAlreadySelectedWarn(string SelectedItemKey, string SelectedListKey)
        {
            _SelectedItemKey = SelectedItemKey;
            _SelectedListKey = SelectedListKey;
        }
        #endregion

        #region properties

        //The culture name of the list item selected.
        public string SelectedItemCultureName
        {
            get 
            {
                string cultName = null;
                // The names stay null until SetCulture is called. The long name is tried first and
                // the user name is the fallback.
                if (_CultureSrc != null)
                {
                    cultName = _CultureSrc.GetLongName(_SelectedItemKey);
                    if(cultName == null)
                    {
                        return _CultureSrc.GetUserName(_SelectedItemKey);
                    }
                }
                return cultName;
            }
        }
        
        //The culture name of the list
        public string SelectedListCultureName
        {
            get
            {
                string cultName = null;
                if (_CultureSrc != null)
                {
                    cultName = _CultureSrc.GetLongName(_SelectedListKey);
                    if (cultName == null)
                    {
                        return _CultureSrc.GetUserName(_SelectedListKey);
                    }
                }
                return cultName;
            }
        }
        
        /// <summary>
        /// returns the severity Err type of the error.
        /// </summary>
        public ErrorType Err{get{return ErrorType.Warning;}}
        #endregion

        #region public methods

        /// <summary>
        /// Setter for the culture source.
        /// </summary>
        /// <param name="Culture">A culture source for obtaining the culture string values needed to build
        /// the warning message.</param>
        public void SetCulture(ICultureSource Culture)
        {
            _CultureSrc = Culture;
        }
        #endregion
    }
}
