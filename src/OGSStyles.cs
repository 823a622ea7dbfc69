using UnityEngine;

/// <summary>
/// Shared interface colours; an alpha below 1 lets the scene show through.
/// </summary>
public static class OGSColors
{
    // Primary Palette
    public static readonly Color BackgroundColor = new Color(0.121f, 0.148f, 0.137f, 0.8f);  // #1F2523 Deep dark gray/green
    public static readonly Color ActiveColor = new Color(0.075f, 0.949f, 0.573f, 1.0f);   // #13f292 Electric green accent
    public static readonly Color LineColor = new Color(0.267f, 0.325f, 0.306f, 0.8f);     // #44534E Medium gray/border

    // Button & Interactive Elements
    public static readonly Color ButtonBackgroundColor = new Color(0.243f, 0.278f, 0.271f, 1.0f); // #3E4745 Inactive button gray
    public static readonly Color ButtonHighlightColor = new Color(0.121f, 0.16f, 0.15f, 1.0f);   // #1F2A26 Hover state dark green
    public static readonly Color ButtonSelectedColor = new Color(0.05f, 0.05f, 0.05f, 0.9f);   // Very dark for selected
    /// <summary>
    /// Same RGB as BackgroundColor at alpha 0.5, so disabled buttons read as faded background.
    /// </summary>
    public static readonly Color ButtonDisabledColor = new Color(0.121f, 0.148f, 0.137f, 0.5f); // Dimmed dark (with alpha)

    // Text Colors
    public static readonly Color TextValueColor = new Color(1, 1, 1, 1f);    // Bright for values/numbers
    public static readonly Color TextLabelColor = new Color(0.8f, 0.8f, 0.8f, 1f);    // Dimmed for labels

    // Trail Gradient
    public static readonly Color TrailStart = new Color(0.988f, 0.875f, 0.039f, 1.0f); // #FCDF0A Intense yellow
    public static readonly Color TrailEnd = new Color(1.0f, 0.34f, 0.0f, 1.0f); // #FF5700 Intense orange
}
