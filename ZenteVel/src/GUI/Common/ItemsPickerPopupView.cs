/*
 * View model for a popup that lets the user pick any number of keys from a list. Each key is shown
 * either under its culture-specific user name or as itself, and the choices are held by a
 * multi-select ListBoxCustom. Open shows this object as a prompt. The OK command passes the
 * selected keys to the caller's action and closes the prompt, while Cancel only closes it, so the
 * action is never called.
 */
using System;
using System.Collections.Generic;

namespace ZenteVel.GUI.Common
{
    public class ItemsPickerPopupView
    {
        private UiCulture _Ui;
        private ListBoxCustom<string> _ListBox;
        private Command _CmdGroupPickerSelectorView_OK;
        private Command _CmdGroupPickerSelectorView_Cancel;
        private Action<List<string>> _Results;




        /// <summary>
        /// Applies the culture by default.
        /// </summary>
        public ItemsPickerPopupView(List<string> Keys, UiCulture Ui, Action<List<string>> ResultsAction)
        {

            Init(Keys, Ui, ResultsAction, true);
        }

        public ItemsPickerPopupView(List<string> Keys, UiCulture Ui, Action<List<string>> ResultsAction, bool ApplyCulture)
        {

            Init(Keys, Ui, ResultsAction, ApplyCulture);

        }

        /// <summary>
        /// Null keys, UI or action are rejected before any state is set.
        /// </summary>
        private void Init(List<string> Keys, UiCulture Ui, Action<List<string>> ResultsAction, bool ApplyCulture)
        {
            if (Keys == null)
            {
                throw new ArgumentNullException("Keys");
            }
            if (Ui == null)
            {
                throw new ArgumentNullException("Ui");
            }
            if (ResultsAction == null)
            {
                throw new ArgumentNullException("ResultsAction");
            }
            _Ui = Ui;
            _Results = ResultsAction;

            // Pairs each key with its display text; the key is what comes back through the results
            // action, and the text is what the list shows.
            List<KeyValuePair<string, string>> lis = new List<KeyValuePair<string, string>>(Keys.Count);

            foreach (string x in Keys)
            {
                if (ApplyCulture) {
                    lis.Add(new KeyValuePair<string, string>(x, Ui.CultureSource.GetUserName(x)));
                }
                else {
                    lis.Add(new KeyValuePair<string, string>(x, x));
                }

            }
            // The two-argument constructor gives multiple selection, and no selection change
            // callback is needed because results are read only on OK.
            _ListBox = new ListBoxCustom<string>(lis, null);

            _CmdGroupPickerSelectorView_OK = new Command(CmdGroupPickerSelectorView_OK, true);
            _CmdGroupPickerSelectorView_Cancel = new Command(CmdGroupPickerSelectorView_Cancel, true);
        }

        #region ViewModel properties definition.


        public List<CustomListItem<string>> Selections
        {
            get
            {
                return _ListBox.Items;
            }
        }

        public Command CGroupPickerSelectorViewOK
        {
            get { return _CmdGroupPickerSelectorView_OK; }
        }

        public Command CGroupPickerSelectorViewCancel
        {
            get { return _CmdGroupPickerSelectorView_Cancel; }
        }
        #endregion

        #region ViewModel Support API.
        public void Open()
        {
            _Ui.UiPromptSrc.ShowPrompt(this);
        }

        private void CmdGroupPickerSelectorView_OK()
        {
            // Hands over the list box's live selection list, not a copy, in the order the keys
            // were selected.
            _Results(_ListBox.SelectedKeys);
            _Ui.UiPromptSrc.ClosePrompt();
        }


        private void CmdGroupPickerSelectorView_Cancel()
        {
            _Ui.UiPromptSrc.ClosePrompt();
        }
        #endregion

    }
}
