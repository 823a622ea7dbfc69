/*
 * Plays a frame-by-frame loading animation by swapping the background image of a named element.
 * HideScreen hides the whole document.
 */
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;

public class LoadingSpinner : MonoBehaviour
{
    public UIDocument uiDocument;
    public Texture2D[] frames;
    public float framesPerSecond = 12.0f;
    VisualElement spinnerImage;
    Label loadingText;
    int currentFrame;
    float timer;

    void OnEnable()
    {
        if (uiDocument == null)
        {
            uiDocument = GetComponent<UIDocument>();
        }

        VisualElement root = uiDocument.rootVisualElement;
        spinnerImage = root.Q<VisualElement>("loadingSpinner");
        loadingText = root.Q<Label>("loadingText");
    }

    public void HideScreen()
    {
        uiDocument.rootVisualElement.visible = false;
        uiDocument.rootVisualElement.style.display = DisplayStyle.None;
    }

    void Update()
    {
        if (spinnerImage == null || frames == null || frames.Length == 0)
        {
            return;
        }

        // Advance animation frame
        timer += Time.deltaTime;
        // Subtracting the period keeps leftover time. At 12 fps the period is about 0.083 s, so
        // after a 0.1 s frame about 0.017 s carries over. At most one frame advances per Update.
        if (timer >= 1.0f / framesPerSecond)
        {
            timer -= 1.0f / framesPerSecond;
            currentFrame = (currentFrame + 1) % frames.Length;
            spinnerImage.style.backgroundImage = new StyleBackground(frames[currentFrame]);
        }
    }
}
