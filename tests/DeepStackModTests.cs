/*
 * Checks how DeepStackMod resizes stacks. Each test creates the mod through NewMod, adds defs of
 * its own to the static DefDatabase, calls DefsLoaded and sometimes SettingsChanged, then reads
 * the defs back.
 */
using System;
using System.Linq;
using DeepStack;
using HugsLib;
using RimWorld;
using Verse;
using Xunit;

// One class, so that the tests run one at a time: the mod's options, DefDatabase and HugsLib's
// settings are static, as in the game. Each test works on defs of its own.
public class DeepStackModTests
{
	// Creates the mod as HugsLib does, then enters the settings as its settings screen does.
	private static DeepStackMod NewMod(bool active)
	{
		var mod = (DeepStackMod)Activator.CreateInstance(typeof(DeepStackMod), nonPublic: true);
		mod.ModIsActive = active;
		// Entering settings only works after the mod is created: Handles[name] throws
		// KeyNotFoundException for a name that has no handle yet.
		Enter("P_SmallStackSize", "1000");
		Enter("P_LargeStackSize", "10000");
		Enter("P_ChunkStackSize", "1");
		return mod;
	}

	/// <summary>
	/// The Assert.True fails the test at once when a validator refuses the text, so a bad value
	/// never goes unnoticed.
	/// </summary>
	private static void Enter(string name, string text) =>
		Assert.True(HugsLibController.Instance.Settings.GetModSettings("DeepStack", "DeepStack").Handles[name].TrySetFromString(text));

	private static ThingDef Def(string defName, int stackLimit, params ThingCategoryDef[] categories)
	{
		var def = new ThingDef { defName = defName, stackLimit = stackLimit, thingCategories = categories.ToList() };
		DefDatabase<ThingDef>.Add(def);
		return def;
	}

	[Fact]
	public void DefsLoadedSizesEachClassOfItem()
	{
		var mod = NewMod(true);
		// The limits 74 and 75 sit on either side of the line between small and large items: 74 is
		// expected to become 1000 and 75 to become 10000. A def whose category is not a chunk
		// keeps 1.
		ThingDef small = Def("LoadSmall", 74), large = Def("LoadLarge", 75), single = Def("LoadSingle", 1, new ThingCategoryDef()),
			stone = Def("LoadStone", 1, ThingCategoryDefOf.StoneChunks), slag = Def("LoadSlag", 1, ThingCategoryDefOf.Chunks);
		mod.DefsLoaded();

		Assert.Equal(new[] { 1000, 10000, 1 }, new[] { small.stackLimit, large.stackLimit, single.stackLimit });
		foreach (var chunk in new[] { stone, slag })
		{
			// With a chunk size of 1, both the stack limit and the count per cell are 1.
			Assert.Equal((1, 1), (chunk.stackLimit, chunk.deepCountPerCell));
			Assert.True(chunk.designateHaulable && chunk.selectable);
			Assert.Equal(Traversability.Standable, chunk.passability);
			Assert.IsType<CompProperties_Forbiddable>(Assert.Single(chunk.comps));
		}
	}

	[Fact]
	public void SettingsChangedAppliesEnteredSizesByClassAtLoad()
	{
		var mod = NewMod(true);
		ThingDef small = Def("ChangeSmall", 10), large = Def("ChangeLarge", 100), chunk = Def("ChangeChunk", 1, ThingCategoryDefOf.StoneChunks);
		mod.DefsLoaded();
		Enter("P_SmallStackSize", "500");
		Enter("P_LargeStackSize", "20000");
		Enter("P_ChunkStackSize", "20");
		mod.SettingsChanged();

		Assert.Equal(new[] { 500, 20000, 20, 20 }, new[] { small.stackLimit, large.stackLimit, chunk.stackLimit, chunk.deepCountPerCell });
		// A second pass through SettingsChanged must not add another forbiddable comp.
		Assert.Single(chunk.comps);
	}

	[Fact]
	public void ValidatorsAcceptTheirRangeOnly()
	{
		Assert.True(DeepStackMod.ValidValue("2") && DeepStackMod.ValidValue("100000"));
		// Each validator refuses values just outside its range as well as text that is not a
		// number.
		Assert.False(DeepStackMod.ValidValue("1") || DeepStackMod.ValidValue("100001") || DeepStackMod.ValidValue("abc"));
		Assert.True(DeepStackMod.ValidChunkValue("1") && DeepStackMod.ValidChunkValue("200"));
		Assert.False(DeepStackMod.ValidChunkValue("0") || DeepStackMod.ValidChunkValue("201") || DeepStackMod.ValidChunkValue("abc"));
	}

	[Fact]
	public void InactiveModChangesNoDef()
	{
		var mod = NewMod(false);
		ThingDef item = Def("InactiveItem", 10), chunk = Def("InactiveChunk", 1, ThingCategoryDefOf.Chunks);
		mod.DefsLoaded();

		// An inactive mod leaves deepCountPerCell at 0, the field's default.
		Assert.Equal((10, 0), (item.stackLimit, chunk.deepCountPerCell));
		Assert.Empty(chunk.comps);
	}
}
