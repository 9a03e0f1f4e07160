/*
 * Defines a spec set with one fixed unit per Y-unit type, where only Temperature changes a limit:
 * its minimum is raised to 32 while its maximum stays at the default 6500. Every other type uses 0
 * through 6500 with gain 0.1. A request for a unit that is not listed resolves to the type's only
 * entry, so the returned spec carries that entry's unit rather than the one asked for.
 */
using System.Collections.Generic;

namespace ZenteVel.Sender.YvalSpec
{
	public class RSenderYValSpecs : SenderYValSpecs
	{
        public RSenderYValSpecs() : base()
        {
            _Specs = new Dictionary<string, List<YValSpec>>
            {
                { "Temperature", new List<YValSpec>
                    {
                        new YValSpec { Unit = "F", Min = 32}
                    }
                },
                { "Pressure", new List<YValSpec>
                    {
                        new YValSpec { Unit = "PSI"}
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
