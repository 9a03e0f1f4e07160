/*
 * Holds one editable Y-value spec whose defaults are a wildcard unit, a range of 0 through 6500
 * and a gain of 0.1.
 */
namespace ZenteVel.Sender.YvalSpec
{
	public class YValSpec
	{
		public string Unit { get; set; } = "*";
		public double Min { get; set; }
		public double Max { get; set; } = 6500;
		public double Gain { get; set; } = 0.1;
		public double Offset { get; set; }

		public RoYValSpec CreateNewReadOnly(string NewUnit)
		{
			return new RoYValSpec((Unit == "*" ? NewUnit : Unit), Min, Max, Gain, Offset);
		}
	}
}
