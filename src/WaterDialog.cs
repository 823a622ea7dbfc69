/*
 * Hazard prompt whose visibility is driven by an opacity transition. ShowDialog displays the root
 * and makes the inner dialog opaque, while HideDialog or any button click only fades the dialog to
 * zero. When a transition ends at zero opacity, OnAnimationEnded removes the root from layout and
 * clears isOpen. All three buttons share one handler, so a click here only closes the dialog.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class WaterDialog : MonoBehaviour
{
    public Button dropButton;
    public Button rehitButton;
    public Button mulliganButton;

    private VisualElement root;
    private VisualElement dialog;
    public bool isOpen;

    private void OnEnable()
    {
        root = GetComponent<UIDocument>().rootVisualElement;
        dialog = root.Q<VisualElement>("hazardDialog");
        dialog.style.opacity = 0f;
        dropButton = root.Q<Button>("dropButton");
        rehitButton = root.Q<Button>("rehitButton");
        mulliganButton = root.Q<Button>("mulliganButton");

        dropButton.clicked += HandleButtonClick;
        rehitButton.clicked += HandleButtonClick;
        mulliganButton.clicked += HandleButtonClick;

        root.RegisterCallback<TransitionEndEvent>(OnAnimationEnded);
    }

    private void OnDisable()
    {
        dropButton.clicked -= HandleButtonClick;
        rehitButton.clicked -= HandleButtonClick;
        mulliganButton.clicked -= HandleButtonClick;
        root.UnregisterCallback<TransitionEndEvent>(OnAnimationEnded);
    }

    private void Start()
    {
        // The root starts removed from layout so nothing is shown until ShowDialog.
        dialog.style.opacity = 0f;
        root.style.display = DisplayStyle.None;

    }

    public void ShowDialog()
    {
        dialog.style.opacity = 1f;
        isOpen = true;
        root.style.display = DisplayStyle.Flex;

    }

    public void HideDialog()
    {
        // The root stays displayed until the fade ends; OnAnimationEnded then sets its display to
        // None.
        dialog.style.opacity = 0f;
        isOpen = false;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnAnimationEnded(TransitionEndEvent evt)
    {
        // The end of a fade-in also arrives here and is ignored, because opacity is 1 then.
        if (dialog.style.opacity == 0)
        {
            root.style.display = DisplayStyle.None;
            isOpen = false;
            Debug.Log("OnAnimationEnded");
        }
    }

    private void HandleButtonClick()
    {
        Debug.Log("HazardButtonClicked");

        dialog.style.opacity = 0f;

    }

}
