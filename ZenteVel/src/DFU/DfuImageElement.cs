/*
 * Holds one element of a DFU image: a start address, a size and a data array, set once at
 * construction and exposed only through getters.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZenteVel.DFU
{
    public class DfuImageElement
	{
		private readonly int _dwElementAddress;
		private readonly int _dwElementSize;
		private readonly byte[] _Data;
		public DfuImageElement(int Address, int Size, byte[] Data)
		{
			_dwElementAddress = Address;
			_dwElementSize = Size;
			_Data = Data;
		}

		public int Address
		{
			get
			{
				return _dwElementAddress;
			}
		}

		public int Size
		{
			get
			{
				return _dwElementSize;
			}
		}

		public byte[] Data
		{
			get
			{
				return _Data;
			}
		}
	}
}
