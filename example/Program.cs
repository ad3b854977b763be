// Does the game's part: loads the ThingDefs of a defs file, creates DeepStackMod as HugsLib does,
// and drives it; each further argument name=value is text entered on the settings screen.
// Start: dotnet run --project example -- example/Defs.xml P_SmallStackSize=500 P_ChunkStackSize=20
using System.Xml.Linq;
using DeepStack;
using HugsLib;
using RimWorld;
using Verse;

foreach (var entry in XDocument.Load(args[0]).Root.Elements("ThingDef"))
{
	DefDatabase<ThingDef>.Add(new ThingDef
	{
		defName = (string)entry.Element("defName"),
		stackLimit = (int?)entry.Element("stackLimit") ?? 1,
		thingCategories = entry.Element("thingCategories")?.Elements("li")
			.Select(li => typeof(ThingCategoryDefOf).GetField(li.Value)?.GetValue(null) as ThingCategoryDef ?? new ThingCategoryDef()).ToList()
	});
}

var mod = (DeepStackMod)Activator.CreateInstance(typeof(DeepStackMod), nonPublic: true);
mod.ModIsActive = true;
mod.DefsLoaded();
var settings = HugsLibController.Instance.Settings.GetModSettings(mod.ModIdentifier, mod.ModIdentifier);
Print();

if (args.Length > 1)
{
	foreach (var argument in args.Skip(1))
	{
		var name = argument.Split('=')[0];
		var text = argument.Substring(name.Length).TrimStart('=');
		if (!settings.Handles.TryGetValue(name, out var handle))
			Console.WriteLine($"unknown setting: {name}");
		else if (!handle.TrySetFromString(text))
			Console.WriteLine($"refused: {name}={text}, keeps {handle.StringValue}");
	}
	mod.SettingsChanged();
	Console.WriteLine("after SettingsChanged:");
	Print();
}

void Print()
{
	foreach (var handle in settings.Handles.Values)
		Console.WriteLine($"setting {handle.Name} ({handle.Title}) = {handle.StringValue}");
	foreach (var def in DefDatabase<ThingDef>.AllDefs)
		Console.WriteLine($"{def.defName}: stackLimit {def.stackLimit}, deepCountPerCell {def.deepCountPerCell}");
}
