/*
 * Encodes selected list items as a bitmap and decodes a bitmap back to item keys. Each item's
 * data, read as an integer, is the bit position it owns. An all-zero bitmap maps to the items that
 * carry no data.
 */
using System;
using System.Collections.Generic;
using ZenteVel.Memory;

namespace ZenteVel.ConfigSettings.Settings.List
{
    public static class Type2List
    {
        public static Tuple<byte[], byte[]> GetInfoForWrite(List<String> SelectedItems, ISelectionList SelectionList)
        {
            if (SelectionList == null)
                throw new ArgumentNullException("SelectionList");

            // Example: selecting items whose data are 0 and 3 sets bits 0 and 3 in this four-byte
            // buffer.
            BitStream bits = new BitStream(new byte[4]); // all zeros by default and nothing selected
            { // Now see if anything is selected?
                if (SelectedItems != null)
                {
                    // Items without data set no bit, so selecting only such items writes all
                    // zeros.
                    foreach (ListPair item in SelectionList.GetItems(SelectedItems))
                        if (item.HasData)
                            bits.SetBit(item.GetDataAsInt(), true);
                }
            }

            return new Tuple<byte[], byte[]>(bits.PeekAll(), null);
        }

        public static List<String> Update(byte[] Data, ISelectionList SelectionList)
        {
            if (SelectionList == null)
                throw new ArgumentNullException("SelectionList");

            return FindListItemKeysFromBitmap(Data, SelectionList);
        }

        private static List<String> FindListItemKeysFromBitmap(byte[] Data, ISelectionList SelectionList)
        {
            List<String> returnValue = new List<string>();
            BitStream b = new BitStream(Data);
            // An all-zero bitmap is read as the selection of every data-less item, the counterpart
            // of writing zeros for them.
            if (b.IsAllBitsZero)
            {
                foreach (ListPair p in SelectionList.GetAllItems())
                {
                    if (!p.HasData)
                        returnValue.Add(p.Key);
                }
            }
            else
            {
                foreach (ListPair p in SelectionList.GetAllItems())
                {
                    // Each item with data is tested at its own bit position, so several keys can
                    // be returned.
                    if (p.HasData && b.PeekAtBit(p.GetDataAsInt() )==true)
                        returnValue.Add(p.Key);
                }
            }
            return returnValue;
        }
    }
}
