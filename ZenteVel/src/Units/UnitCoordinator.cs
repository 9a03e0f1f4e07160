/*
 * Passes a unit-system change on to the settings controls of a config page. Each coordinator
 * registers itself in a static list of weak references, so the static UserUnitChanged can reach
 * every live coordinator with a matching Key without keeping it alive. A coordinator resolves its
 * target settings once and caches them, either from the keys its setting source lists or by
 * visiting the host. Internal changes are forwarded with conversion off and user changes with
 * conversion on.
 */
using System.Collections.Generic;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Action;
using ZenteVel.ConfigSettings.Settings;

namespace ZenteVel.Units
{
	public class UnitCoordinator : ConfigUiItem, ISettingInit, IActChangeUnitSystem
	{
		private List<IActChangeUnitSystem> _Settings = null;

		public static void UserUnitChanged(UnitSystem System, string Key)
		{
			foreach (var item in FindAllUnitCoordinators(Key))
			{
				item.ChangeUserUnitSystem(System, true);
			}
		}

		private static List<UnitCoordinator> FindAllUnitCoordinators(string Key)
		{
			List<UnitCoordinator> Cs = new List<UnitCoordinator>();
			// Dead references are collected here and removed after the loop, because removing from
			// _CoordinatorsRef while enumerating it would throw InvalidOperationException.
			List<System.WeakReference> WrToRemove = new List<System.WeakReference>();
			foreach (var item in _CoordinatorsRef)
			{
				if (item.IsAlive)
				{
					UnitCoordinator TempC = item.Target as UnitCoordinator;
					if (TempC != null)
					{
						if (TempC.Key == Key)
							Cs.Add(TempC);
					}
				}
				else
				{
					WrToRemove.Add(item);
				}
			}
			foreach (var item in WrToRemove) _CoordinatorsRef.Remove(item);

			return Cs;
		}
		private static List<System.WeakReference> _CoordinatorsRef = new List<System.WeakReference>(1);

		//================================================================================
		//================================================================================
		//================================================================================

		public UnitCoordinator()
		{
			_CoordinatorsRef.Add(new System.WeakReference(this));
		}

		private IUnitCoordinatorUtil SetSrc { get { return (IUnitCoordinatorUtil)_SetSrc; } }

		//================================================================================
		private void UpdateInternalUnits(UnitSystem System)
		{
			GetSettings();

			// The DoConvert argument that ChangeInternalUnitSystem receives is not passed on;
			// false is used here and true in UpdateUserUnits.
			foreach (var item in _Settings)
				item.ChangeInternalUnitSystem(System, false);
		}

		//================================================================================
		private void UpdateUserUnits(UnitSystem System)
		{
			GetSettings();

			foreach (var item in _Settings)
				item.ChangeUserUnitSystem(System, true);
		}

		private void GetSettings()
		{
			// Resolved only on first use and then cached, so controls added later are not picked
			// up.
			if (_Settings == null)
			{
				List<string> Keys = SetSrc.GetSettingKeys();
				if (Keys.Count > 0)
				{
					_Settings = new List<IActChangeUnitSystem>(Keys.Count);
					foreach (var item in Keys)
					{
						// The explicit cast throws InvalidCastException if a found control does
						// not implement IActChangeUnitSystem; coordinators are skipped so that
						// none forwards to another one through this list.
						IActChangeUnitSystem Uc = (IActChangeUnitSystem)_Host.GetIFindControl().FindControl(item);
						if ((Uc != null) && (!(Uc is UnitCoordinator)))
						{
							_Settings.Add(Uc);
						}
					}
				}
				else
				{
					// With no keys listed, the host is visited to collect every setting that
					// supports a unit system.
					SettingsThatSupportUnitSystem Getter = new SettingsThatSupportUnitSystem();
					_Host.Visit(Getter);
					_Settings = Getter.Settings;
				}
			}
		}

		//================================================================================
		public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
		{
			base.Init(Host, Parent, DataSource);
		}

		//================================================================================
		public bool ChangeInternalUnitSystem(UnitSystem System, bool DoConvert)
		{
			UpdateInternalUnits(System);
			return false;
		}

		//================================================================================
		public bool ChangeUserUnitSystem(UnitSystem System, bool DoConvert)
		{
			UpdateUserUnits(System);
			return false;
		}
	}
}
