/*
 * Defines a spec set with one fixed unit per Y-unit type (F, PSI, %, V, A, RPM, ft). Temperature
 * and Pressure are limited to -100 through 6400, and the others use the 0 through 6500 defaults.
 * Units that are not listed resolve to the type's only entry and keep its unit.
 */
using System.Collections.Generic;

namespace ZenteVel.Sender.YvalSpec
{
	public class TE600A118FixedYValSpec : SenderYValSpecs
	{
        public TE600A118FixedYValSpec() : base()
        {
            _Specs = new Dictionary<string, List<YValSpec>>
			{
				{ "Temperature", new List<YValSpec>
					{
						new YValSpec { Unit = "F", Min = -100, Max = 6400}
					}
				},
				{ "Pressure", new List<YValSpec>
					{
						new YValSpec { Unit = "PSI", Min = -100, Max = 6400}
					}
				},
				{ "Level", new List<YValSpec>
					{
						new YValSpec { Unit = "%"}
					}
				},
				{ "Voltage", new List<YValSpec>
					{
						new YValSpec { Unit = "V"}
					}
				},
				{ "Current", new List<YValSpec>
					{
						new YValSpec { Unit = "A"}
					}
				},
				{ "Speed", new List<YValSpec>
					{
						new YValSpec { Unit = "RPM"}
					}
				},
				{ "Length", new List<YValSpec>
					{
						new YValSpec { Unit = "ft"}
					}
				}
			};
		}
	}
}
