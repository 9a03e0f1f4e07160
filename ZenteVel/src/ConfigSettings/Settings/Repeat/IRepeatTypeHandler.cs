/*
 * Declares callbacks that reshape a repeat group's integer item list on reading from the device,
 * on adding and on removing items; adding hands its result to a callback instead of returning it.
 */
using System;
using System.Collections.Generic;
using ZenteVel.GUI;

namespace ZenteVel.ConfigSettings.Settings.Repeat
{
    public interface IRepeatTypeHandler
    {
        List<int> OnReadFromDevice(List<int> Unformatted);

        void OnAddItem(List<int> Current, int MaxItems, UiCulture Ui, Action<List<int>> NewItemsToAdd);

        List<int> OnRemoveItem(List<int> Unformatted);
    }
}
