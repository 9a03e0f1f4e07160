namespace IxriLix.Support
{
    /// <summary>
    /// One flash sector of a DFU device's memory map.
    /// </summary>
    public class MappingSector
    {
        public string Name;
        public uint dwSectorIndex;
        public uint dwStartAddress;
        public uint dwSectorSize;
    }
}
