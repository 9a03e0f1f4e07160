namespace ZenteVel.Units
{
    public enum UnitSystem
    {
        /// <summary>
        /// Default means no unit system was chosen, as opposed to an explicit Metric or US.
        /// </summary>
        Default,
        Metric,
        // The name SettingSender gives the metric system (US stays the value after Metric).
        EU = Metric,
        US
    }
}
