/*
 * Builds a small UI panel with a bold label at the top and a large value at the bottom, both over
 * a background image. Init adds the Image if it is missing and creates the two text objects only
 * once. SetValue relies on Init having run, since it writes to the value text that Init creates.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIDataPanel : MonoBehaviour
{
    public TMP_FontAsset dataFont;
    GameObject labelView;
    TextMeshProUGUI labelText;
    GameObject valueView;
    TextMeshProUGUI valueText;

    public void Init(string label, string value, float sizeFactor=1f)
    {
        // A repeated Init keeps the one Image, since a second Graphic cannot be added.
        Image background = GetComponent<Image>();
        if (background == null)
        {
            background = gameObject.AddComponent<Image>();
        }
        background.color = OGSColors.BackgroundColor;

        // On a repeated Init the views already exist, so the new label, value and sizeFactor are
        // ignored and only the background colour is applied again.
        if (labelView == null)
        {
            labelView = new GameObject("UIDataPanelLabel");
            RectTransform labelRectTransform = labelView.AddComponent<RectTransform>();
            // Anchored across the top edge with a width delta of 0, so the label spans the panel;
            // sizeFactor 2 makes it 100 units tall with a 28-point font.
            labelRectTransform.anchoredPosition = new Vector2(0, 5 * sizeFactor);
            labelRectTransform.sizeDelta = new Vector2(0, 50 * sizeFactor);
            labelRectTransform.anchorMin = new Vector2(0f, 1f);
            labelRectTransform.anchorMax = new Vector2(1f, 1f);
            labelRectTransform.pivot = new Vector2(0.5f, 1f); // Pivot at top
            // Passing false keeps the RectTransform values just set relative to the panel instead
            // of keeping a world position.
            labelView.transform.SetParent(this.transform, false);

            labelText = labelView.AddComponent<TextMeshProUGUI>();
            labelText.text = label;
            labelText.fontSize = 14 * sizeFactor;
            labelText.fontStyle = FontStyles.Bold;
            labelText.alignment = TextAlignmentOptions.Center;
            labelText.color = OGSColors.TextLabelColor;
        }

        if (valueView == null)
        {
            valueView = new GameObject("UIDataPanelValue");
            RectTransform valueRectTransform = valueView.AddComponent<RectTransform>();
            valueRectTransform.anchoredPosition = new Vector2(0, 5 * sizeFactor);
            valueRectTransform.sizeDelta = new Vector2(0, 50 * sizeFactor);
            valueRectTransform.anchorMin = new Vector2(0f, 0f);
            valueRectTransform.anchorMax = new Vector2(1f, 0f);
            // Anchored across the bottom edge and pivoted there, so the positive y of 5 lifts the
            // value slightly above that edge.
            valueRectTransform.pivot = new Vector2(0.5f, 0f); // Pivot at bottom
            valueView.transform.SetParent(this.transform, false);

            valueText = valueView.AddComponent<TextMeshProUGUI>();
            valueText.text = value;
            valueText.fontSize = 28 * sizeFactor;
            valueText.fontStyle = FontStyles.Bold;
            // Only the value text uses dataFont; the label keeps the default font.
            valueText.font = dataFont;
            valueText.alignment = TextAlignmentOptions.Center;
            valueText.color = OGSColors.TextValueColor;
        }
    }

    public void SetValue(string value)
    {
        valueText.text = value;
    }
}
