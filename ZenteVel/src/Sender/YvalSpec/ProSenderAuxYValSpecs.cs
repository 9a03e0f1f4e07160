/*
 * Defines a spec set in which every one of the seven Y-unit types has a single wildcard entry, so
 * GetYValueSpec accepts whatever unit the caller asks for and copies that unit into the returned
 * read-only spec. Temperature and Pressure are bounded to -100 through 6400. The other five keep
 * the YValSpec defaults of 0 through 6500 with gain 0.1. Because each list holds exactly one
 * entry, GetSingleYValueSpecToModify succeeds for every type listed here.
 */
namespace ZenteVel.Sender.YvalSpec
{
	public class ProSenderAuxYValSpecs : SenderYValSpecs
	{
        public ProSenderAuxYValSpecs() : base()
        {
            _Specs = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<YValSpec>>
            {
                { "Temperature", new System.Collections.Generic.List<YValSpec>
                    {
                        new YValSpec { Unit = "*", Min = -100, Max = 6400 }
                    }
                },
                { "Pressure", new System.Collections.Generic.List<YValSpec>
                    {
                        new YValSpec { Unit = "*", Min = -100, Max = 6400 }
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
