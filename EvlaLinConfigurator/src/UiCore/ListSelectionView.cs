/*
 * Shows a prompt where the user ticks items of a SettingList, keeping a working copy of the
 * selected keys apart from the committed list. Show loads that copy and the tick marks, then opens
 * the prompt. Each tick the user makes goes through the list's CheckAndMakeSelection, whose
 * returned errors decide whether Apply and Ok can run. After every tick the marks are redrawn from
 * the working copy. Ok and Apply commit the copy to the list, and Ok also closes the prompt;
 * Cancel closes it without committing.
 */
using System;
using System.Collections.Generic;
using EvlaLinConfigurator.UiCore.Settings.List.Errors;
using ZenteVel.GUI;

namespace EvlaLinConfigurator.UiCore
{
    public class ListSelectionView : ViewBase
    {
        private readonly SettingList _List;
        private readonly UiCulture _Ui;
        private readonly List<SettingListItemBase> _ListItems;
        /// <summary>
        /// Working copy of the selected item keys, which Apply and Ok commit. Show refills it each
        /// time, so picks left in a cancelled prompt are dropped on the next Show.
        /// </summary>
        private readonly List<string> _CurrentlySelectedItems;
        private IEnumerable<IListSettingError> _Errors;

        private readonly Command _CSetListViewCancel;
        private readonly Command _CSetListViewApply;
        private readonly Command _CSetListViewOk;
        private readonly Command _CDummyDoNothing;

        public ListSelectionView(SettingList list, UiCulture ui, List<SettingListItemBase> listItems)
        {
            _List = list;
            _Ui = ui;
            _ListItems = listItems;

            _CSetListViewApply = new Command(CmdSetListViewApply);
            _CSetListViewCancel = new Command(CmdSetListViewCancel);
            _CSetListViewOk = new Command(CmdSetListViewOk);
            _CDummyDoNothing = new Command(() => { });

            _CurrentlySelectedItems = new List<string>();

            // Hooks each item to ListItemCallback before anything is shown, so every user tick
            // reaches the selection check.
            RegisterListItems();
        }


        public List<SettingListItemBase> GuiListItems
        {
            get { return _ListItems; }
        }

        public IEnumerable<IListSettingError> Errors
        {
            get { return _Errors; }
        }

        public Command CSetListViewCancel
        {
            get { return _CSetListViewCancel; }
        }

        public Command CSetListViewApply
        {
            get { return _CSetListViewApply; }
        }

        public Command CSetListViewOk
        {
            get { return _CSetListViewOk; }
        }

        public Command CDummyDoNothing
        {
            get { return _CDummyDoNothing; }
        }


        public void Show(IEnumerable<string> SelectedListItems)
        {
            if (SelectedListItems == null)
            {
                throw new ArgumentNullException("SelectedListItems");
            }

            // The keys are copied into the working list, so it does not depend on the caller's
            // enumerable after this call.
            _CurrentlySelectedItems.Clear();
            _CurrentlySelectedItems.AddRange(SelectedListItems);

            // Unticks every item, then ticks only those whose key is in the selection; a key with
            // no matching item is skipped.
            ClearAllSelections();
            InitSelections(SelectedListItems);
            // Errors are checked against the starting selection, so the prompt opens showing any
            // problems that selection already has.
            _Errors = _List.CheckSelections(_CurrentlySelectedItems);
            NotifyPropertyChanged("Errors");

            _Ui.UiPromptSrc.ShowPrompt(this);
        }


        /// <summary>
        /// Callbacks - Gui action perform these actions
        /// </summary>

        private void CmdSetListViewApply()
        {
            _List.CommitSelection(_CurrentlySelectedItems);
        }

        private void CmdSetListViewCancel()
        {
            _Ui.UiPromptSrc.ClosePrompt();
        }

        private void CmdSetListViewOk()
        {
            _List.CommitSelection(_CurrentlySelectedItems);
            _Ui.UiPromptSrc.ClosePrompt();
        }


        /// <summary>
        /// GUI stuff
        /// </summary>

        private void RegisterListItems()
        {
            foreach (var listItem in _ListItems)
            {
                listItem.SetNotifier(ListItemCallback);
            }
        }

        private void ClearAllSelections()
        {
            foreach (var listItem in _ListItems)
            {
                listItem.QuietChange(false);
            }
        }

        private void InitSelections(IEnumerable<string> Selections)
        {
            foreach (var selection in Selections)
            {
                string key = selection;

                SettingListItemBase itemToSelect = _ListItems.Find(x => x.Key == key);

                if (itemToSelect != null)
                    itemToSelect.QuietChange(true);
            }
        }

        private void ListItemCallback(string ItemKey, bool IsSelected)
        {
            // CheckAndMakeSelection gets the toggled key, its new state and the working list, and
            // returns the errors that result.
            _Errors = _List.CheckAndMakeSelection(ItemKey, IsSelected, _CurrentlySelectedItems);

            // Apply and Ok are enabled only when NoErrors accepts the returned error set;
            // otherwise both are disabled.
            if (SettingList.NoErrors(_Errors))
            {
                _CSetListViewApply.CanExecute = true;
                _CSetListViewOk.CanExecute = true;
            }
            else
            {
                _CSetListViewApply.CanExecute = false;
                _CSetListViewOk.CanExecute = false;
            }

            foreach (var error in _Errors)
            {
                error.SetCulture(_Ui.CultureSource);
            }

            NotifyPropertyChanged("Errors");

            // Redraws every mark from the working list, so the shown ticks match it after the
            // call, whatever CheckAndMakeSelection did with the tick.
            ClearAllSelections();
            InitSelections(_CurrentlySelectedItems);
        }
    }
}
