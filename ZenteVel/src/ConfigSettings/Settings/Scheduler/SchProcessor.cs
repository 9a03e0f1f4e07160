using System;
using System.Collections.Generic;

namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// Turns a scheduler's items into the device's schedule block and back. The block holds
    /// NumberOfSchedulerUnits slots of ItemDataSize bytes each.
    /// </summary>
    public abstract class SchProcessor
    {
        private readonly int _NumberOfSchedulerUnits;
        private readonly int _ItemDataSize;
        private readonly SchedulerConfig _Config;
        private readonly ISchedulerParent _Parent;
        private readonly ICurrentTime _Time;

        #region Constructor
        protected SchProcessor(int MaxItems, int ItemSize, SchedulerConfig SetConfig, ISchedulerParent SchSet, ICurrentTime CurrentTime)
        {
            _NumberOfSchedulerUnits = MaxItems;
            _ItemDataSize = ItemSize;
            _Config = SetConfig;
            _Parent = SchSet;
            _Time = CurrentTime;
        }
        #endregion

        /// <summary>
        /// Number of slots in the device's block.
        /// </summary>
        protected int NumberOfSchedulerUnits => _NumberOfSchedulerUnits;

        /// <summary>
        /// Bytes per slot.
        /// </summary>
        protected int ItemDataSize => _ItemDataSize;

        /// <summary>
        /// Limits of the scheduler type, handed to the items that Update creates.
        /// </summary>
        protected SchedulerConfig Config => _Config;

        /// <summary>
        /// The scheduler that owns the items that Update creates.
        /// </summary>
        protected ISchedulerParent Parent => _Parent;

        /// <summary>
        /// Clock handed to the items that Update creates.
        /// </summary>
        protected ICurrentTime Time => _Time;

        /// <summary>
        /// Creates the whole block (NumberOfSchedulerUnits * ItemDataSize bytes) from the items,
        /// unused slots marked as such; an empty list gives a block with every slot unused.
        /// </summary>
        /// <returns>The block, and a mask of the bytes to write (null writes every byte).</returns>
        public abstract Tuple<byte[], byte[]> GetLowLevelData(List<SettingSchedulerItem> Schedulers);

        /// <summary>
        /// Creates the items from a block read from the device; unused or corrupt slots are
        /// skipped. Never returns null.
        /// </summary>
        public abstract List<SettingSchedulerItem> Update(byte[] Data);
    }
}
