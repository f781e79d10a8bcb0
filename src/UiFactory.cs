using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ModList;

/// <summary>
/// Makes the rows and controls of the mod list screen.
///
/// Everything is a copy of a template that ModListScreen cut from the game's own
/// credits texts, back button and settings checkbox, so it keeps the game's style.
/// Bind stores the list and the templates; texts and rows go to the end of the
/// list, and controls stay in the list until a row takes them.
/// </summary>
internal static class UiFactory
{
    private const float ControlSpacing = 24f;

    private static RectTransform content;
    private static GameObject headingTemplate;
    private static GameObject bodyTemplate;
    private static GameObject buttonTemplate;
    private static GameObject toggleTemplate;

    /// <summary>
    /// Whether a settings checkbox was found to copy for on/off settings.
    /// </summary>
    internal static bool HasToggle => toggleTemplate != null;

    /// <summary>
    /// Stores the list content and the templates. Called on every build, so a
    /// rebuilt screen never uses the templates of a destroyed one.
    /// </summary>
    internal static void Bind(
        RectTransform rows, GameObject textTemplate, GameObject subTextTemplate, GameObject button, GameObject toggle)
    {
        content = rows;
        headingTemplate = textTemplate;
        bodyTemplate = subTextTemplate;
        buttonTemplate = button;
        toggleTemplate = toggle;
    }

    /// <summary>
    /// A mod's own text, shown as written: rich-text tags in it do not apply.
    /// </summary>
    internal static string Plain(string text)
    {
        return "<noparse>" + text + "</noparse>";
    }

    /// <summary>
    /// Adds a line of text to the list, in the heading style or the body style.
    /// </summary>
    internal static void AddText(bool heading, string text)
    {
        Copy(heading ? headingTemplate : bodyTemplate, content).GetComponent<TMP_Text>().text = text;
    }

    /// <summary>
    /// Adds a row: the label, taking the room the controls leave, then the controls
    /// in the order given.
    /// </summary>
    internal static void AddEntryRow(string label, params GameObject[] controls)
    {
        GameObject row = new GameObject("ModListRow", typeof(RectTransform));
        row.transform.SetParent(content, false);

        HorizontalLayoutGroup layout = row.AddComponent<HorizontalLayoutGroup>();
        layout.spacing = ControlSpacing;
        layout.childControlWidth = true;
        layout.childControlHeight = true;
        layout.childForceExpandWidth = false;
        layout.childForceExpandHeight = false;

        GameObject text = Copy(bodyTemplate, row.transform);
        text.GetComponent<TMP_Text>().text = label;
        text.AddComponent<LayoutElement>().flexibleWidth = 1f;

        foreach (GameObject control in controls)
        {
            control.transform.SetParent(row.transform, false);
        }
    }

    /// <summary>
    /// A copy of the back button with its own label and click.
    /// </summary>
    internal static Button CreateSmallButton(string label, UnityAction onClick)
    {
        Button button = Copy(buttonTemplate, content).GetComponent<Button>();

        // A fresh event, so nothing the template's click did comes along.
        button.onClick = new Button.ButtonClickedEvent();
        button.onClick.AddListener(onClick);
        button.GetComponentInChildren<TMP_Text>(true).text = label;
        return button;
    }

    /// <summary>
    /// A button showing a setting's value, which the mod chose, so it is shown plain.
    /// </summary>
    internal static Button CreateControlButton(string value, UnityAction onClick)
    {
        Button button = CreateSmallButton(string.Empty, onClick);
        SetButtonLabel(button, value);
        return button;
    }

    internal static void SetButtonLabel(Button button, string value)
    {
        button.GetComponentInChildren<TMP_Text>(true).text = Plain(value);
    }

    /// <summary>
    /// A copy of the settings checkbox, set without telling onChanged.
    /// </summary>
    internal static Toggle CreateControlToggle(bool isOn, UnityAction<bool> onChanged)
    {
        Toggle toggle = Copy(toggleTemplate, content).GetComponent<Toggle>();

        toggle.onValueChanged = new Toggle.ToggleEvent();
        toggle.SetIsOnWithoutNotify(isOn);
        toggle.onValueChanged.AddListener(onChanged);
        return toggle;
    }

    /// <summary>
    /// A text box showing a copy of the body text, submitted when an edit ends.
    /// </summary>
    internal static TMP_InputField CreateInputField(string text, UnityAction<string> onSubmit)
    {
        GameObject box = new GameObject("ModListInput", typeof(RectTransform));
        box.transform.SetParent(content, false);

        TMP_InputField input = box.AddComponent<TMP_InputField>();
        input.textComponent = Copy(bodyTemplate, box.transform).GetComponent<TMP_Text>();
        input.SetTextWithoutNotify(text);
        input.onEndEdit.AddListener(onSubmit);
        return input;
    }

    /// <summary>
    /// Copies a hidden template under a parent and shows the copy.
    /// </summary>
    private static GameObject Copy(GameObject template, Transform parent)
    {
        GameObject copy = Object.Instantiate(template, parent);
        copy.SetActive(true);
        return copy;
    }
}
