/*
 * Encodes selected list items as a byte array with one slot per list item, writing a constant into
 * each selected slot. It also decodes such an array back to keys. A mask of the same length marks
 * only the selected slots with 0xFF.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenteVel.Memory;

namespace ZenteVel.ConfigSettings.Settings.List
{
    public static class Type3List
    {
        public static Tuple<byte[], byte[]> GetInfoForWrite(List<String> SelectedItems, ISelectionList SelectionList, int ListConst)
        {
            if (SelectionList == null)
                throw new ArgumentNullException("SelectionList");
            // ListConst must be at least 1, so a selected slot never looks like an unselected zero
            // slot.
            if (ListConst < 1)
                throw new ArgumentOutOfRangeException("ListConst");

            // The array length is the number of setting list items, and each item's data, read as
            // an integer, is its slot index.
            byte[] dataBytes = new byte[SelectionList.GetNumOfSettingListItems()]; // Initialized to all zero.
            byte[] maskBytes = new byte[dataBytes.Length]; // Initialized to all zeros.

            if (SelectedItems != null && SelectedItems.Count > 0)
            {
                // Change data bytes where one or more items in the dataspace are selected.
                int[] index = new int[SelectedItems.Count];
                {
                    int count = 0;
                    foreach (ListPair p in SelectionList.GetItems(SelectedItems))
                    {
                        index[count] = p.GetDataAsInt();
                        count++;
                    }
                }
                for (int i = 0; i < index.Length; i++)
                {
                    // Example: with ListConst 2 and four slots, selecting the item whose data is 1
                    // gives data {0,2,0,0} and mask {0,0xFF,0,0}.
                    dataBytes[index[i]] = (byte)ListConst;
                    maskBytes[index[i]] = 0xFF; // Mask means I am valid. mask is initialized to zero so no need for unselected items
                }
            }
            return new Tuple<byte[], byte[]>(dataBytes, maskBytes);
        }

        public static List<String> Update(byte[] Data, ISelectionList SelectionList, int ListConst)
        {
            if (Data == null)
                throw new ArgumentNullException("Data");
            if (SelectionList == null)
                throw new ArgumentNullException("SelectionList");
            if (ListConst < 1)
                throw new ArgumentOutOfRangeException("ListConst");

            // maxnumsel is only the initial capacity of the lists; several slots can still be
            // found.
            const int maxnumsel = 1;
            List<string> newselecteditems = new List<String>();
            List<byte> foundindexes = new List<byte>(maxnumsel);
            List<string> serchedkeylist;

            // Each slot holding ListConst is recorded as a found index.
            for (int i = 0; i < Data.Length; i++)
                if (Data[i] == ListConst)
                    foundindexes.Add((byte)i);


            serchedkeylist = new List<string>(maxnumsel);
            foreach (ListPair p in SelectionList.GetAllItems())
            {
                foreach (byte ind in foundindexes)
                {
                    // A pair matches only when its data is exactly the one-byte slot index, so
                    // pairs with multi-byte data never match here.
                    if (p.IsDataEqual(new byte[] { ind }))
                    {
                        serchedkeylist.Add(p.Key);
                        break;
                    }
                }
                // The scan stops once every found slot has a key.
                if (serchedkeylist.Count == foundindexes.Count)
                    break;
            }
            // When nothing matches, the empty list created earlier is returned.
            if (serchedkeylist.Count > 0)
                newselecteditems = serchedkeylist;
            
            return newselecteditems;
        }
    }
}
