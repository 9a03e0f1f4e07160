/*
 * Holds an immutable snapshot of a Y-value spec; the constructor fixes all five values, and they
 * cannot be changed afterwards.
 */
namespace ZenteVel.Sender.YvalSpec
{
	public class RoYValSpec
	{
		public RoYValSpec(string Unit, double Min, double Max, double Gain, double Offset)
		{
			this.Unit = Unit;
			this.Min = Min;
			this.Max = Max;
			this.Gain = Gain;
			this.Offset = Offset;
		}

		public string Unit { get; }
		public double Min { get; }
		public double Max { get; }
		public double Gain { get; }
		public double Offset { get; }
	}
}
