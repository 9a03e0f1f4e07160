/*
 * Encodes selected list items by appending each item's data as a fixed-size block of bits. It
 * decodes by reading the bits back one block at a time and looking up the item whose data equals
 * each block.
 */
using System;
using System.Collections.Generic;
using ZenteVel.Memory;

namespace ZenteVel.ConfigSettings.Settings.List
{
    public static class Type4List
    {
        public static Tuple<byte[], byte[]> GetInfoForWrite(List<String> SelectedItems, ISelectionList SelectionList, int BlockSize)
        {
            if (SelectionList == null)
                throw new ArgumentNullException("SelectionList");

            BitStream data = new BitStream();
            foreach (ListPair p in SelectionList.GetItems(SelectedItems))
                data.AppendBits(p.GetData(), BlockSize);
            // With no selection the result is a single zero byte.
            if (data.IsEmpty)
                data.AppendBits(new byte[1], 8);
            return new Tuple<byte[], byte[]>(data.PeekAll(), null);
        }

        public static List<String> Update(byte[] Data, ISelectionList SelectionList, int BlockSize)
        {
            if (SelectionList == null)
                throw new ArgumentNullException("SelectionList");

            BitStream cb = new BitStream(Data);
            List<String> newSelectedItems = new List<string>();
            // Continues while at least BlockSize bits remain unread; blocks with no matching item
            // add no key.
            while (cb.NumOfBitsUnRead >= BlockSize)
            {
                byte[] toc = cb.SeekBitsWithOffset(0, BlockSize);
                foreach (ListPair lp in SelectionList.GetAllItems())
                {
                    // Comparison is on the returned block bytes, so an item's data must have the
                    // same byte length as a block to match.
                    if (lp.IsDataEqual(toc))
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
