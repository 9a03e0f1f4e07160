using System;
using System.Collections.Generic;

namespace EvlaLinConfigurator.UiCore
{
    /// <summary>
    /// Owns a set of data pairs. Each DataPairView asks it whether a proposed X or Y value would
    /// duplicate another pair's value, and asks it to remove that view's pair.
    /// </summary>
    public interface IDataPairHolder
    {
        /// <summary>
        /// Determines if this Y-Value would equal the Y-Value of one of the other DataPairs in the
        /// <see cref="Config.DataPairHolder.DataPairs"/> List.
        /// </summary>
        /// <param name="DataPair"><see cref="Config.DataPairView"/> value being checked.</param>
        /// <param name="YValue">Double Y-Value being checked.</param>
        bool CheckYValue(DataPairView DataPair, double YValue);

        /// <summary>
        /// Determines if this X-Value would equal the X-Value of one of the other DataPairs in the
        /// <see cref="Config.DataPairHolder.DataPairs"/> List.
        /// </summary>
        /// <param name="DataPair"><see cref="Config.DataPairView"/> value being checked.</param>
        /// <param name="XValue">Double X-Value being checked.</param>
        bool CheckXValue(DataPairView DataPair, double XValue);

        void RemoveRequest(DataPairView DataPair);
    }
}
