using System;
using System.Collections.Generic;
using System.Linq;
using ZenteVel.Memory;
using ZenteVel.Utility;
using System.Diagnostics.CodeAnalysis;

namespace ZenteVel.ConfigSettings.Settings.List
{
    /// <summary>
    /// Single-selection list, stored as the selected item's raw bytes.
    /// </summary>
    public static class Type1List
    {
        [SuppressMessage("Microsoft.Usage", "CA2233:OperationsShouldNotOverflow", MessageId = "selitems-1")]
        public static Tuple<byte[], byte[]> GetInfoForWrite(List<String> SelectedItems, ISelectionList SelectionList)
        {
            if (SelectionList == null)
                throw new ArgumentNullException("SelectionList");

            // With no selection, or more than one selected item, a single zero byte is written.
            Byte[] data = new byte[1]; // Send zeros if nothing is selected.
            if ((SelectedItems != null) && (SelectedItems.Count == 1)) // This H/L setting can only have one selection.
            {
                // GetItems is assumed to return at least one item for the selected key, or First
                // throws.
                ListPair selItem = SelectionList.GetItems(SelectedItems).First();
                if (selItem.HasData)
                    data = new BitStream(selItem.GetData()).PeekAll(); // Just make a copy of data fully padded.
            }
            return new Tuple<byte[], byte[]>(data, null);
        }

        /// <summary>
        /// Finds the item whose data, read as an int, equals the stored bytes. Only the first match
        /// is returned.
        /// </summary>
        public static List<string> Update(byte[] Data, ISelectionList SelectionList)
        {
            if (SelectionList == null)
                throw new ArgumentNullException("SelectionList");
            List<String> newSelectedItems = new List<string>();
            {
                int ipair;

                // Run through every list entry to see which one contains the data we got. (should only be one.
                foreach (ListPair lp in SelectionList.GetAllItems())
                {
                    ipair = lp.GetDataAsInt();
                    // Items without data give -1, so the HasData check stops them from matching.
                    int dataInt = Numbers.ConvertByteArrToInt(Data);
                    if (lp.HasData && (ipair == dataInt))
                    {
                        newSelectedItems.Add(lp.Key);
                        break;
                    }
                }
            }
            return newSelectedItems;
        }
    }
}
