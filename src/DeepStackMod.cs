/*
 * A RimWorld mod built on HugsLib applies every Harmony patch in its own assembly when it is
 * constructed, then rewrites the stack limits of item defs from three user settings. The
 * constructor wires up settings getters, or fixed defaults when HugsLib settings types cannot
 * load. DefsLoaded and SettingsChanged both go through LoadAndResolveModData, which copies the
 * live setting values into the static OPTION fields before UpdateStacks applies them. Defs are
 * sorted into categories only on the first UpdateStacks call, so later calls reuse that sorting
 * even after stackLimit has been overwritten.
 */
using HugsLib;
using HugsLib.Settings;
using RimWorld;
using System;
using System.Collections.Generic;
using System.Reflection;
using Verse;

namespace DeepStack
{		
	#region mod basis
	[StaticConstructorOnStartup]
    public class DeepStackMod : ModBase
	{
		internal const string MODNAME = "DeepStack";

		/// <summary>
		/// Created in InitThisMod with the fixed seed 50, so its sequence is the same on every run.
		/// </summary>
		public static Random zufallswert;

		/// <summary>
		/// Values last applied to the defs; HasSomethingChanged compares them with the live
		/// getters.
		/// </summary>
		public static int OPTION_SmallStackSize;
		public static int OPTION_LargeStackSize;
		public static int OPTION_ChunkStackSize;
		
		/// <summary>
		/// Getters for the live setting values, assigned in InitThisMod; they must be set before
		/// DefsLoaded or SettingsChanged call them.
		/// </summary>
		private Func<int> PARAM_SmallStackSize;
		private Func<int> PARAM_LargeStackSize;
		private Func<int> PARAM_ChunkStackSize;

		/// <summary>
		/// Stays null until the first UpdateStacks call, then maps each defName to the category
		/// taken from its original stackLimit or chunk category.
		/// </summary>
		private Dictionary<string, StackType> dicRegister = null;

		private enum StackType
		{
			SMALL = 0,			// stacks < 75 items
			LARGE = 1,			// stacks of 75 items or more
			CHUNK = 2			// mineral chunks stacks
		}

        #region constructor
        private DeepStackMod()
        {
			var harmony = new HarmonyLib.Harmony("rimworld.mod.deepstack");
			// PatchAll registers the patch classes found in this mod's assembly under the Harmony
			// ID above.
			harmony.PatchAll(Assembly.GetExecutingAssembly());
			InitThisMod();
		}
        #endregion

        #region validation

        public static bool ValidValue(string _value)
        {
			// TryParse writes 0 on failure, so text such as "abc" yields 0 and is rejected;
			// "100001" is also rejected.
			int val = 2;
			int.TryParse(_value, out val);
			return val >= 2 && val <= 100000;
        }

		public static bool ValidChunkValue(string _value)
		{
			// Same parsing rule as ValidValue, with the range 1..200.
			int val = 1;
			int.TryParse(_value, out val);
			return val >= 1 && val <= 200;
		}
		#endregion

		private void InitThisMod()
		{
			#region sets all random values
			// initialization parameters
			zufallswert = new Random(50);
			#endregion sets all random values


			#region reads in current settings

			try
			{
				// If HugsLib settings types fail to load, the catch below installs the same
				// defaults that the handles declare.
				new Action(() => {
					var modSetting = HugsLibController.Instance.Settings.GetModSettings(MODNAME, MODNAME);
					modSetting.EntryName = MODNAME;

					// creating settings handles
					var objSmallHandle = modSetting.GetHandle("P_SmallStackSize", "Small Stack Size", "set value in range of 2..100000, default=1000", 1000, ValidValue);
					// The getter captures the handle, so each call reads the handle's current
					// value rather than a snapshot.
					PARAM_SmallStackSize = () => objSmallHandle.Value;
					var objLargeHandle = modSetting.GetHandle("P_LargeStackSize", "Large Stack Size", "set value in range of 2..100000, default=10000", 10000, ValidValue);
					PARAM_LargeStackSize = () => objLargeHandle.Value;
					var objChunkHandle = modSetting.GetHandle("P_ChunkStackSize", "Chunk Stack Size", "set value in range of 1..200, default=1", 1, ValidChunkValue);
					PARAM_ChunkStackSize = () => objChunkHandle.Value;
				}
				).Invoke();
			}
			catch (TypeLoadException)
			{
				// These constants match the handle defaults, so the mod behaves the same without
				// the settings UI.
				PARAM_SmallStackSize = () => 1000;
				PARAM_LargeStackSize = () => 10000;
				PARAM_ChunkStackSize = () => 1;
			}
			#endregion reads in current settings
		}


		#region overridden functions
		public override string ModIdentifier => MODNAME;

		#region main entry points
		public override void DefsLoaded()
		{
			if (ModIsActive)
			{
				LoadAndResolveModData();
			}
		}

		#region settings handling
		private bool HasSomethingChanged()
		{
			return ((OPTION_SmallStackSize != PARAM_SmallStackSize()) ||
				(OPTION_LargeStackSize != PARAM_LargeStackSize()) ||
				(OPTION_ChunkStackSize != PARAM_ChunkStackSize()));
		}


		/// <summary>
		/// LoadAndResolveModData runs only when at least one of the three values differs from what
		/// was last applied.
		/// </summary>
		public override void SettingsChanged()
		{
			if (ModIsActive)
			{
				if (HasSomethingChanged())
				{
					LoadAndResolveModData();
				}
			}
		}

		private void UpdateChosenSettings()
		{
			OPTION_SmallStackSize = PARAM_SmallStackSize();
			OPTION_LargeStackSize = PARAM_LargeStackSize();
			OPTION_ChunkStackSize = PARAM_ChunkStackSize();
		}

		private void LoadAndResolveModData()
		{
			UpdateChosenSettings();
			UpdateStacks();
		}

        #region stack updates
        private void UpdateStacks()
		{
            if (dicRegister == null)
            {
                dicRegister = new Dictionary<string, StackType>();

                // This pass runs once. Registering by defName means a duplicate defName keeps the
                // first def's category.
                foreach (ThingDef objSubject in DefDatabase<ThingDef>.AllDefs)
                {
                    if (!objSubject.defName.NullOrEmpty())
                    {
                        if (!dicRegister.ContainsKey(objSubject.defName))
                        {
                            // Chunk categories are tested first, so a chunk def is registered as
                            // CHUNK whatever its stackLimit is.
                            if (!objSubject.thingCategories.NullOrEmpty() && (objSubject.thingCategories.Contains(ThingCategoryDefOf.StoneChunks) || objSubject.thingCategories.Contains(ThingCategoryDefOf.Chunks)))
                            {
                                dicRegister.Add(objSubject.defName, StackType.CHUNK);
                                objSubject.stackLimit = OPTION_ChunkStackSize;
                                objSubject.deepCountPerCell = OPTION_ChunkStackSize;
                                objSubject.designateHaulable = true;
                                objSubject.neverMultiSelect = false;
                                objSubject.passability = Traversability.Standable;
                                objSubject.altitudeLayer = AltitudeLayer.Item;
                                // Because this pass runs only once, each chunk def gets exactly
                                // one extra Forbiddable comp from here.
                                objSubject.comps.Add(new CompProperties_Forbiddable());
                                objSubject.selectable = true;
                                objSubject.tradeNeverStack = false;
                                objSubject.drawGUIOverlay = true;
                                objSubject.resourceReadoutPriority = ResourceCountPriority.Middle;
                                objSubject.resourceReadoutAlwaysShow = true;
                                // This runs after the field edits above, so the def and the
                                // resource counter pick them up; it is repeated for each chunk
                                // def.
                                objSubject.ResolveReferences();
                                objSubject.PostLoad();
                                ResourceCounter.ResetDefs();
                            }
                            else if (objSubject.stackLimit > 1)
                            {
                                // For example, a limit of 74 gives SMALL and 75 gives LARGE.
                                // Non-chunk defs with a limit of 1 or less are never registered
                                // and keep their limit.
                                if (objSubject.stackLimit < 75)
                                    dicRegister.Add(objSubject.defName, StackType.SMALL);
                                else
                                    dicRegister.Add(objSubject.defName, StackType.LARGE);
                            }
                        }
                    }
                }
            }

            // This pass runs on every call, including the first, and sets limits from the stored
            // categories rather than the current stackLimit, which earlier calls have overwritten.
            foreach (ThingDef objSubject in DefDatabase<ThingDef>.AllDefs)
            {
                if (!objSubject.defName.NullOrEmpty())
                {
                    if (dicRegister.ContainsKey(objSubject.defName))
                    {
                        var eRegistered = dicRegister[objSubject.defName];
                        switch (eRegistered)
                        {
                            case StackType.SMALL:
                                objSubject.stackLimit = OPTION_SmallStackSize;
                                break;
                            case StackType.LARGE:
                                objSubject.stackLimit = OPTION_LargeStackSize;
                                break;
                            // Chunks also get deepCountPerCell set, so a cell can hold as many as
                            // one stack allows.
                            case StackType.CHUNK:
                                objSubject.stackLimit = OPTION_ChunkStackSize;
                                objSubject.deepCountPerCell = OPTION_ChunkStackSize;
                                break;
                        }
                    }
                }
            }
		}
		#endregion stack updates

        #endregion settings handling
        #endregion main entry points
        #endregion overridden functions
    }
	#endregion mod basis
}
