using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ModList
{
    // Shows a mod's own config entries inside the Mods screen.
    // Entries are written straight to the .cfg when changed. A setting only takes
    // effect once the mod reads it: many mods only read it at startup, so restart
    // the game for those
    internal static class ConfigEditor
    {
        /// <summary>
        /// Set by Initialize. Apply and the input handler log through it, so Initialize must run
        /// before any setting is edited.
        /// </summary>
        private static ManualLogSource log;

        internal static void Initialize(ManualLogSource logger)
        {
            log = logger;
        }

        // How many settings the mod exposes
        internal static int CountEntries(PluginInfo info)
        {
            return GetVisibleEntries(info).Count;
        }

        // Builds the editor rows, grouped by section
        internal static void Populate(PluginInfo info)
        {
            UiFactory.AddText(
                false,
                "<alpha=#99>Changes are written to the .cfg file right away. "
                + "Some mods only read their settings at startup, so restart "
                + "the game for those.<alpha=#FF>");

            // sectionOrder keeps sections in the order their first entry appears, which the
            // Dictionary alone does not guarantee.
            List<string> sectionOrder = new List<string>();
            Dictionary<string, List<ConfigEntryBase>> sections =
                new Dictionary<string, List<ConfigEntryBase>>();
            foreach (ConfigEntryBase entry in GetVisibleEntries(info))
            {
                string section = entry.Definition.Section;
                if (!sections.ContainsKey(section))
                {
                    sections[section] = new List<ConfigEntryBase>();
                    sectionOrder.Add(section);
                }
                sections[section].Add(entry);
            }

            foreach (string section in sectionOrder)
            {
                UiFactory.AddText(
                    false,
                    "<b><size=120%>" + UiFactory.Plain(section) + "</size></b>");
                // A higher Order comes first, and untagged entries count as 0, so they sit below
                // positive orders and above negative ones. The sort is stable, so equal orders
                // keep file order.
                foreach (ConfigEntryBase entry in sections[section].OrderByDescending(OrderOf))
                    AddEntry(entry);
            }
        }

        // Entries the mod itself didn't hide
        private static List<ConfigEntryBase> GetVisibleEntries(PluginInfo info)
        {
            List<ConfigEntryBase> visible = new List<ConfigEntryBase>();
            // A plugin with no live instance or config has no entries, so its count is 0 and no
            // rows are built.
            if (info.Instance == null || info.Instance.Config == null)
                return visible;

            ConfigFile configFile = info.Instance.Config;
            // Iterates a copy of Keys, so a change to the key set during the loop cannot break the
            // enumeration.
            foreach (ConfigDefinition definition in new List<ConfigDefinition>(configFile.Keys))
            {
                ConfigEntryBase entry = configFile[definition];
                if (IsBrowsable(entry))
                    visible.Add(entry);
            }
            return visible;
        }

        // A field of a ConfigurationManagerAttributes tag, read by name.
        // Null when no tag sets it
        private static object ReadTag(ConfigEntryBase entry, string fieldName)
        {
            // Across several tags, the first one with a non-null field of this name wins.
            object[] tags = entry.Description == null
                ? null : entry.Description.Tags;
            if (tags == null)
                return null;
            foreach (object tag in tags)
            {
                if (tag == null)
                    continue;
                FieldInfo field = tag.GetType().GetField(fieldName);
                if (field == null)
                    continue;
                object value = field.GetValue(tag);
                if (value != null)
                    return value;
            }
            return null;
        }

        // Only an explicit false hides an entry
        private static bool IsBrowsable(ConfigEntryBase entry)
        {
            object browsable = ReadTag(entry, "Browsable");
            return !(browsable is bool) || (bool)browsable;
        }

        private static bool IsReadOnly(ConfigEntryBase entry)
        {
            object readOnly = ReadTag(entry, "ReadOnly");
            // Anything but an explicit true leaves the entry editable.
            return readOnly is bool && (bool)readOnly;
        }

        private static int OrderOf(ConfigEntryBase entry)
        {
            object order = ReadTag(entry, "Order");
            // Order must be an int. Another type, or no tag, gives 0.
            return order is int ? (int)order : 0;
        }

        private static void AddEntry(ConfigEntryBase entry)
        {
            string label = "<b>" + UiFactory.Plain(entry.Definition.Key) + "</b>"
                + Details(entry);

            EntryControl control = CreateControl(entry);
            if (IsReadOnly(entry))
            {
                // A read-only row gets a disabled control and no Reset button.
                control.Selectable.interactable = false;
                UiFactory.AddEntryRow(label, control.Root);
                return;
            }

            Button reset = UiFactory.CreateSmallButton(
                "Reset",
                () =>
                {
                    // Reset goes through Apply, so the default is saved like any other change.
                    // Refresh then redraws the control, since the value changed outside it.
                    Apply(entry, entry.DefaultValue);
                    control.Refresh();
                });
            UiFactory.AddEntryRow(label, control.Root, reset.gameObject);
        }

        // Saves the file, unless setting the value already did
        private static void Commit(ConfigEntryBase entry)
        {
            if (!entry.ConfigFile.SaveOnConfigSet)
                entry.ConfigFile.Save();
        }

        private static void Apply(ConfigEntryBase entry, object value)
        {
            try
            {
                // An error from setting or saving is logged, not thrown out of the UI callback.
                entry.BoxedValue = value;
                Commit(entry);
            }
            catch (Exception e)
            {
                log.LogWarning(
                    "Could not change " + entry.Definition.Key + ": " + e.Message);
            }
        }

        // Description, default and (for numbers) the range
        private static string Details(ConfigEntryBase entry)
        {
            string text = string.Empty;
            if (entry.Description != null
                && !string.IsNullOrEmpty(entry.Description.Description))
                text = UiFactory.Plain(entry.Description.Description);

            // Each part after the first is joined with two spaces. For example, description
            // "Speed", default 5 and range 1 to 10 give "Speed  Default: 5  Range: 1 to 10".
            string defaultText = DefaultText(entry);
            if (defaultText != null)
                text += (text.Length > 0 ? "  " : string.Empty)
                    + "Default: " + UiFactory.Plain(defaultText);

            string rangeText = RangeText(entry);
            if (rangeText != null)
                text += (text.Length > 0 ? "  " : string.Empty)
                    + "Range: " + UiFactory.Plain(rangeText);

            // With nothing to show, the label gets no second line.
            return text.Length == 0
                ? string.Empty : "\n<size=70%><alpha=#99>" + text + "<alpha=#FF></size>";
        }

        private static string DefaultText(ConfigEntryBase entry)
        {
            try
            {
                // A type the converter can't write leaves the default out instead of failing the
                // row.
                return TomlTypeConverter.ConvertToString(
                    entry.DefaultValue, entry.SettingType);
            }
            catch
            {
                return null;
            }
        }

        private static string RangeText(ConfigEntryBase entry)
        {
            try
            {
                NumericRange range = GetRange(entry);
                if (range == null)
                    return null;
                return TomlTypeConverter.ConvertToString(range.Min, range.Type)
                    + " to " + TomlTypeConverter.ConvertToString(range.Max, range.Type);
            }
            catch
            {
                return null;
            }
        }

        // One per entry: a tick box for a yes/no, a button cycling through a
        // fixed set of choices, otherwise a box holding the value as the .cfg writes it
        private static EntryControl CreateControl(ConfigEntryBase entry)
        {
            // A bool gets a tick box only when the factory can build one. Otherwise it falls
            // through to GetOptions and becomes a false/true cycle button.
            if (entry.SettingType == typeof(bool) && UiFactory.HasToggle)
                return CreateToggle(entry);

            List<object> options = GetOptions(entry);
            if (options == null)
                return CreateInput(entry);

            return CreateCycleButton(entry, options);
        }

        private static EntryControl CreateToggle(ConfigEntryBase entry)
        {
            Toggle toggle = UiFactory.CreateControlToggle(
                (bool)entry.BoxedValue,
                (bool isOn) => Apply(entry, isOn));
            return new EntryControl
            {
                Root = toggle.gameObject,
                Selectable = toggle,
                Refresh = () => toggle.SetIsOnWithoutNotify((bool)entry.BoxedValue)
            };
        }

        // The settings a cycle button goes round: both yes/no values, every
        // choice of an enum (one that can be combined is the exception: any
        // combination could be set), or a list of acceptable values
        private static List<object> GetOptions(ConfigEntryBase entry)
        {
            Type type = entry.SettingType;
            if (type == typeof(bool))
                return new List<object> { false, true };

            if (type.IsEnum && !type.IsDefined(typeof(FlagsAttribute), false))
            {
                List<object> values = new List<object>();
                foreach (object option in Enum.GetValues(type))
                    values.Add(option);
                return values;
            }

            // A list of acceptable values carries its whole list
            AcceptableValueBase acceptable = entry.Description == null
                ? null : entry.Description.AcceptableValues;
            // Matched by name because the type is generic: "AcceptableValueList`1" starts with
            // this prefix for any value type.
            if (acceptable != null
                    && acceptable.GetType().Name.StartsWith("AcceptableValueList"))
            {
                PropertyInfo property = acceptable.GetType()
                    .GetProperty("AcceptableValues");
                Array array = property == null
                    ? null : property.GetValue(acceptable, null) as Array;
                // An empty list gives no options, so the entry gets a text box and the cycle
                // button never takes a modulo of zero.
                if (array != null && array.Length > 0)
                {
                    List<object> values = new List<object>();
                    foreach (object option in array)
                        values.Add(option);
                    return values;
                }
            }
            return null;
        }

        private static EntryControl CreateCycleButton(
            ConfigEntryBase entry, List<object> options)
        {
            // Declared before it is assigned so the click handler can capture it and relabel it.
            Button button = null;
            button = UiFactory.CreateControlButton(
                entry.GetSerializedValue(),
                () =>
                {
                    // Steps on from the current value, read afresh on each click
                    int index = IndexOf(options, entry.BoxedValue);
                    // A value not among the options gives -1, so the click picks the first option.
                    // The last option wraps round: with 3 options, index 2 gives (2 + 1) % 3 = 0.
                    Apply(entry, options[(index + 1) % options.Count]);
                    UiFactory.SetButtonLabel(button, entry.GetSerializedValue());
                });
            return new EntryControl
            {
                Root = button.gameObject,
                Selectable = button,
                Refresh = () =>
                    UiFactory.SetButtonLabel(button, entry.GetSerializedValue())
            };
        }

        private static int IndexOf(List<object> options, object current)
        {
            for (int i = 0; i < options.Count; i++)
                if (object.Equals(options[i], current))
                    return i;
            return -1;
        }

        private static EntryControl CreateInput(ConfigEntryBase entry)
        {
            NumericRange range = GetRange(entry);
            TMP_InputField input = null;
            input = UiFactory.CreateInputField(
                entry.GetSerializedValue(),
                (string text) =>
                {
                    // A number outside the range is moved to its nearer end
                    // rather than rejected
                    if (range != null)
                        text = ClampText(text, range);

                    // Text equal to the stored serialized form is not set again, so leaving the
                    // box unchanged writes nothing.
                    if (text != entry.GetSerializedValue())
                    {
                        try
                        {
                            entry.SetSerializedValue(text);
                            Commit(entry);
                        }
                        catch (Exception e)
                        {
                            log.LogWarning(
                                "Could not set " + entry.Definition.Key
                                + " to \"" + text + "\": " + e.Message);
                        }
                    }
                    // The box is always rewritten from the stored value, so a clamped or refused
                    // entry shows what was actually kept.
                    input.SetTextWithoutNotify(entry.GetSerializedValue());
                });

            // Refuses typed characters that could not lead to a number in range
            if (range != null)
                input.onValidateInput = (string text, int index, char added) =>
                    ValidateChar(input, range, text, index, added);

            return new EntryControl
            {
                Root = input.gameObject,
                Selectable = input,
                Refresh = () => input.SetTextWithoutNotify(entry.GetSerializedValue())
            };
        }

        private static bool IsNumeric(Type type)
        {
            return type == typeof(sbyte) || type == typeof(byte)
                || type == typeof(short) || type == typeof(ushort)
                || type == typeof(int) || type == typeof(uint)
                || type == typeof(long) || type == typeof(ulong)
                || type == typeof(float) || type == typeof(double)
                || type == typeof(decimal);
        }

        // A numeric entry's range, with the bounds read by reflection,
        // since their values come through as objects
        private static NumericRange GetRange(ConfigEntryBase entry)
        {
            if (!IsNumeric(entry.SettingType))
                return null;

            AcceptableValueBase acceptable = entry.Description == null
                ? null : entry.Description.AcceptableValues;
            // The same generic-name match as for lists: "AcceptableValueRange`1".
            if (acceptable == null
                || !acceptable.GetType().Name.StartsWith("AcceptableValueRange"))
                return null;

            PropertyInfo minProperty = acceptable.GetType().GetProperty("MinValue");
            PropertyInfo maxProperty = acceptable.GetType().GetProperty("MaxValue");
            if (minProperty == null || maxProperty == null)
                return null;

            // Bounds that aren't IComparable give no range, so the entry is edited without limits.
            IComparable min = minProperty.GetValue(acceptable, null) as IComparable;
            IComparable max = maxProperty.GetValue(acceptable, null) as IComparable;
            if (min == null || max == null)
                return null;

            Type type = entry.SettingType;
            // Zero is made in the setting's own type because comparing, for example, a boxed int
            // with a boxed double through CompareTo throws.
            object zero = TomlTypeConverter.ConvertToValue("0", type);
            return new NumericRange
            {
                Type = type,
                Min = min,
                Max = max,
                Floating = type == typeof(float) || type == typeof(double)
                    || type == typeof(decimal),
                AllowNegative = min.CompareTo(zero) < 0
            };
        }

        private static char ValidateChar(
            TMP_InputField input, NumericRange range,
            string text, int index, char added)
        {
            // A typed character replaces the current selection
            int selectStart = Math.Min(
                input.selectionStringAnchorPosition, input.selectionStringFocusPosition);
            int selectEnd = Math.Max(
                input.selectionStringAnchorPosition, input.selectionStringFocusPosition);
            // Selection positions outside the text fall back to the caret index, with nothing
            // selected.
            if (selectStart < 0 || selectEnd > text.Length)
            {
                selectStart = Math.Max(0, Math.Min(index, text.Length));
                selectEnd = selectStart;
            }

            // The text as it would be after the key. For example, "12" with "2" selected and "5"
            // typed gives "15".
            string candidate = text.Remove(
                    selectStart, selectEnd - selectStart)
                .Insert(selectStart, added.ToString());
            // Returning '\0' makes the input field drop the character.
            return IsAllowedPrefix(candidate, range) ? added : '\0';
        }

        // Whether the text may stand while a number is being typed: only
        // digits, an optional leading "-" and at most one "." for fractions,
        // and, unless negative, not above the upper end of the range
        private static bool IsAllowedPrefix(string candidate, NumericRange range)
        {
            int start = 0;
            if (candidate.Length > 0 && candidate[0] == '-')
            {
                // Only where the range goes below zero
                if (!range.AllowNegative)
                    return false;
                start = 1;
            }

            // "-" and "." on their own are let in, before the digits that
            // make a value
            bool sawDigit = false;
            bool sawDot = false;
            for (int i = start; i < candidate.Length; i++)
            {
                char c = candidate[i];
                if (c >= '0' && c <= '9')
                    sawDigit = true;
                else if (c == '.' && range.Floating && !sawDot)
                    sawDot = true;
                else
                    return false;
            }
            // Empty text, a lone "-" or a lone "." is let through without asking the converter.
            if (!sawDigit)
                return true;

            object value;
            try
            {
                value = TomlTypeConverter.ConvertToValue(candidate, range.Type);
            }
            catch
            {
                // A value that won't convert is refused
                return false;
            }
            // Only the upper end is checked while typing, and only for a number that isn't
            // negative: with a range of 10 to 20, "1" must be allowed on the way to "15", and with
            // -20 to -10, "-1" on the way to "-15". ClampText deals with the rest when the value
            // is submitted.
            return start == 1 || range.Max.CompareTo(value) >= 0;
        }

        // Moves a number outside the range to its nearer end; text that
        // isn't a number is handed back unchanged
        private static string ClampText(string text, NumericRange range)
        {
            object value;
            try
            {
                value = TomlTypeConverter.ConvertToValue(text, range.Type);
            }
            catch
            {
                // SetSerializedValue then decides what to do with the unconverted text.
                return text;
            }

            // With a range of 1 to 10, "15" becomes "10", "-3" becomes "1", and "7" comes back as
            // typed.
            if (range.Min.CompareTo(value) > 0)
                value = range.Min;
            else if (range.Max.CompareTo(value) < 0)
                value = range.Max;
            else
                return text;
            return TomlTypeConverter.ConvertToString(value, range.Type);
        }

        // A number's type, and the two ends it has to stay inside
        private sealed class NumericRange
        {
            internal Type Type;
            internal IComparable Min;
            internal IComparable Max;
            /// <summary>
            /// Allows a single "." while typing.
            /// </summary>
            internal bool Floating;

            // Whether a leading "-" may be typed: only when the range goes
            // below zero
            internal bool AllowNegative;
        }

        // A row's control, and a way to redisplay it from the config value
        private sealed class EntryControl
        {
            internal GameObject Root;
            internal Selectable Selectable;
            /// <summary>
            /// Redraws without firing the change callback, so a refresh never writes the value
            /// back.
            /// </summary>
            internal Action Refresh;
        }
    }
}
