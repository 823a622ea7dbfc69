/*
 * UXML element whose Init writes a player name into its child label named secondaryPlayerName.
 */
using UnityEngine;
using UnityEngine.UIElements;

[UxmlElement]
public partial class SecondaryPlayer : VisualElement
{
    private Label playerName
    {
        get { return this.Q<Label>("secondaryPlayerName"); }
    }

    #region Public Functions

    public void Init(string name)
    {
        playerName.text = name;
    }

    #endregion
}
