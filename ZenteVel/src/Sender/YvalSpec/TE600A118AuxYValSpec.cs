/*
 * Defines a spec set made entirely of wildcard entries, except that Pressure also carries a kPa
 * entry with gain 1 and limits -1000 through 64000. Temperature and the wildcard Pressure entry
 * are bounded to -100 through 6400, and the other types keep the defaults.
 */
namespace ZenteVel.Sender.YvalSpec
{
	public class TE600A118AuxYValSpec : SenderYValSpecs
	{
        public TE600A118AuxYValSpec() : base()
        {
            // SearchForUnit tries an exact unit match first, so "kPa" selects the second Pressure
            // entry, while any other unit, such as PSI, gets the wildcard entry with its unit
            // replaced. Because Pressure has two entries, GetSingleYValueSpecToModify("Pressure")
            // throws InvalidOperationException.
            _Specs = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<YValSpec>>
            {
                { "Temperature", new System.Collections.Generic.List<YValSpec>
                    {
                        new YValSpec { Unit = "*", Min = -100, Max = 6400 }
                    }
                },
                { "Pressure", new System.Collections.Generic.List<YValSpec>
                    {
                        new YValSpec { Unit = "*", Min = -100, Max = 6400 },
                        new YValSpec { Unit = "kPa", Gain = 1, Min = -1000, Max = 64000 }
                    }
                },
                { "Level", new System.Collections.Generic.List<YValSpec>
                    {
                        new YValSpec { Unit = "*" }
                    }
                },
                { "Voltage", new System.Collections.Generic.List<YValSpec>
                    {
                        new YValSpec { Unit = "*" }
                    }
                },
                { "Current", new System.Collections.Generic.List<YValSpec>
                    {
                        new YValSpec { Unit = "*" }
                    }
                },
                { "Speed", new System.Collections.Generic.List<YValSpec>
                    {
                        new YValSpec { Unit = "*" }
                    }
                },
                { "Length", new System.Collections.Generic.List<YValSpec>
                    {
                        new YValSpec { Unit = "*" }
                    }
                }
            };
		}
    }
}
