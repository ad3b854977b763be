// Plain stand-in for the HugsLib mod library, which can't be had here: only the members that
// DeepStackMod uses, and what its settings screen does with text that a player enters.
using System;
using System.Collections.Generic;
using HugsLib.Settings;

namespace HugsLib
{
	public abstract class ModBase
	{
		public abstract string ModIdentifier { get; }

		// Set by the host that loads the mod.
		public bool ModIsActive { get; set; }

		public virtual void DefsLoaded() { }

		public virtual void SettingsChanged() { }
	}

	public class HugsLibController
	{
		public static HugsLibController Instance { get; } = new HugsLibController();

		public ModSettingsManager Settings { get; } = new ModSettingsManager();
	}
}

namespace HugsLib.Settings
{
	public class ModSettingsManager
	{
		private readonly Dictionary<string, ModSettingsPack> packs = new Dictionary<string, ModSettingsPack>();

		public ModSettingsPack GetModSettings(string modId, string displayName)
		{
			if (!packs.TryGetValue(modId, out var pack))
				packs[modId] = pack = new ModSettingsPack { EntryName = displayName };
			return pack;
		}
	}

	public class ModSettingsPack
	{
		public string EntryName { get; set; }

		public Dictionary<string, SettingHandle> Handles { get; } = new Dictionary<string, SettingHandle>();

		public SettingHandle<T> GetHandle<T>(string name, string title, string description, T defaultValue, SettingHandle.ValueIsValid validator)
		{
			if (!Handles.TryGetValue(name, out var handle))
				Handles[name] = handle = new SettingHandle<T> { Name = name, Title = title, Description = description, Value = defaultValue, Validator = validator };
			return (SettingHandle<T>)handle;
		}
	}

	public abstract class SettingHandle
	{
		public delegate bool ValueIsValid(string value);

		public string Name, Title, Description;
		public ValueIsValid Validator;

		public abstract string StringValue { get; }

		// What the settings screen does with entered text: it becomes the value only when the
		// validator accepts it; refused text leaves the value as it was and returns false.
		public abstract bool TrySetFromString(string text);
	}

	public class SettingHandle<T> : SettingHandle
	{
		public T Value { get; set; }

		public override string StringValue => Convert.ToString(Value);

		public override bool TrySetFromString(string text)
		{
			if (Validator != null && !Validator(text))
				return false;
			Value = (T)Convert.ChangeType(text, typeof(T));
			return true;
		}
	}
}
