/*
 * Defines a spec set with one fixed unit per Y-unit type: F, PSI, %, V, A, RPM and ft. Temperature
 * and Pressure are bounded to -100 through 6400, and the rest use the YValSpec defaults of 0
 * through 6500 with gain 0.1. With no wildcard entry, a request for any other unit falls back to
 * the type's single entry and keeps that entry's fixed unit, so GetYValueSpec("Pressure", "kPa")
 * returns a spec whose Unit is PSI.
 */
using System.Collections.Generic;

namespace ZenteVel.Sender.YvalSpec
{
	public class ProSenderYValSpecs : SenderYValSpecs
	{
        public ProSenderYValSpecs() : base()
        {
            _Specs = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<YValSpec>>
            {
                { "Temperature", new System.Collections.Generic.List<YValSpec>
                    {
                        new YValSpec { Unit = "F", Min = -100, Max = 6400}
                    }
                },
                { "Pressure", new System.Collections.Generic.List<YValSpec>
                    {
                        new YValSpec { Unit = "PSI", Min = -100, Max = 6400}
                    }
                },
                { "Level", new System.Collections.Generic.List<YValSpec>
                    {
                        new YValSpec { Unit = "%"}
                    }
                },
                { "Voltage", new System.Collections.Generic.List<YValSpec>
                    {
                        new YValSpec { Unit = "V"}
                    }
                },
                { "Current", new System.Collections.Generic.List<YValSpec>
                    {
                        new YValSpec { Unit = "A"}
                    }
                },
                { "Speed", new System.Collections.Generic.List<YValSpec>
                    {
                        new YValSpec { Unit = "RPM"}
                    }
                },
                { "Length", new System.Collections.Generic.List<YValSpec>
                    {
                        new YValSpec { Unit = "ft"}
                    }
                }
            };
        }
    }
}
