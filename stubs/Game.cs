// Plain stand-in for the game (namespaces Verse and RimWorld), which can't be had here: only the
// members that DeepStackMod uses. The host (the example program or a test) fills DefDatabase.
using System;
using System.Collections.Generic;

namespace Verse
{
	public class StaticConstructorOnStartupAttribute : Attribute { }

	public enum Traversability { Impassable, Standable }
	public enum AltitudeLayer { Item }
	public enum ResourceCountPriority { Middle }

	public class CompProperties { }

	public class ThingCategoryDef { }

	public class ThingDef
	{
		public string defName;
		public int stackLimit = 1;
		public int deepCountPerCell;
		public bool designateHaulable;
		public bool neverMultiSelect;
		public Traversability passability;
		public AltitudeLayer altitudeLayer;
		public List<CompProperties> comps = new List<CompProperties>();
		public bool selectable;
		public bool tradeNeverStack;
		public bool drawGUIOverlay;
		public ResourceCountPriority resourceReadoutPriority;
		public bool resourceReadoutAlwaysShow;
		public List<ThingCategoryDef> thingCategories;

		// The engine's own work on a changed def: nothing to do in this stand-in.
		public void ResolveReferences() { }
		public void PostLoad() { }
	}

	public static class DefDatabase<T>
	{
		private static readonly List<T> defs = new List<T>();

		public static IEnumerable<T> AllDefs => defs;

		public static void Add(T def) => defs.Add(def);
	}

	public static class NullOrEmptyExtensions
	{
		public static bool NullOrEmpty(this string text) => string.IsNullOrEmpty(text);

		public static bool NullOrEmpty<T>(this List<T> list) => list == null || list.Count == 0;
	}
}

namespace RimWorld
{
	using Verse;

	public static class ThingCategoryDefOf
	{
		public static ThingCategoryDef StoneChunks = new ThingCategoryDef();
		public static ThingCategoryDef Chunks = new ThingCategoryDef();
	}

	public class CompProperties_Forbiddable : CompProperties { }

	public static class ResourceCounter
	{
		// The engine's own work: nothing to do in this stand-in.
		public static void ResetDefs() { }
	}
}
