/*
 * Looks up Y-value specs by Y-unit type in a dictionary that subclasses fill in their
 * constructors. One lookup hands back the single editable spec for a type. The other resolves a
 * unit within the type's list and returns a read-only copy, with a wildcard unit replaced by the
 * requested one.
 */
using System;
using System.Collections.Generic;

namespace ZenteVel.Sender.YvalSpec
{
	public class SenderYValSpecs
	{
		/// <summary>
		/// Stays null in this base class until a subclass assigns it, so both lookups throw
		/// NullReferenceException on a plain SenderYValSpecs.
		/// </summary>
		protected Dictionary<string, List<YValSpec>> _Specs;

		public YValSpec GetSingleYValueSpecToModify(string YUnitType)
		{
			if (YUnitType == null) throw new ArgumentNullException(nameof(YUnitType));
			if (_Specs.TryGetValue(YUnitType, out List<YValSpec> Spec))
			{
				if (Spec.Count == 0)
					throw new System.InvalidOperationException($"No YValSpecs found for the given YUnitType {YUnitType}.");
				if (Spec.Count > 1)
					throw new System.InvalidOperationException($"More than one YValSpecs found for the given YUnitType {YUnitType}.");
			}
			else
			{
				throw new ArgumentOutOfRangeException(nameof(YUnitType), $"YUnitType {YUnitType} was not found.");
			}

			// Returns the stored object itself, so the caller's edits change what every later
			// lookup sees.
			return Spec[0];
		}

		public RoYValSpec GetYValueSpec(string YUnitType, string YUnit)
		{
			if (YUnitType == null) throw new ArgumentNullException(nameof(YUnitType));
			if (YUnit == null) throw new ArgumentNullException(nameof(YUnit));
			if (_Specs.TryGetValue(YUnitType, out List<YValSpec> Spec))
			{
				if (Spec.Count == 0)
					throw new System.InvalidOperationException($"No YValSpecs found for the given YUnitType {YUnitType}.");
				// The empty check above is needed because SearchForUnit falls back to Specs[0].
				return SearchForUnit(YUnit, Spec).CreateNewReadOnly(YUnit);
			}
			else
			{
				throw new ArgumentOutOfRangeException(nameof(YUnitType), $"YUnitType {YUnitType} was not found.");
			}

		}

		private static YValSpec SearchForUnit(string Unit, List<YValSpec> Specs)
		{
			// Check if the unit is supported - used vs. wild card (*)
			YValSpec Spec = Specs.Find(it => it.Unit == Unit);
			if (Spec == null)
			{
				Spec = Specs.Find(it => it.Unit == "*");
			}

			// Check that a specification was found in the list
			if (Spec == null)
			{
				Spec = Specs[0];
			}

			return Spec;
		}
	}
}
