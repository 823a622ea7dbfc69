// Stand-in for the engine's UI components, pointer events, text and input devices (UnityEngine.UI,
// UnityEngine.EventSystems, TMPro, UnityEngine.InputSystem): values only. Keyboard.current and
// Mouse.current are null until a caller sets them; the caller sets the controls' states.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = new Color(1, 1, 1, 1);
    }

    public class Image : Graphic { }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position { get; set; }
        public Camera pressEventCamera { get; set; }
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace TMPro
{
    public enum FontStyles { Normal = 0, Bold = 1 }
    public enum TextAlignmentOptions { Left = 257, Center = 514 }
    public class TMP_FontAsset : Object { }

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; }
        public float fontSize { get; set; } = 36;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public TMP_FontAsset font { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }
}

namespace UnityEngine.InputSystem.Controls
{
    public abstract class InputControl<T>
    {
        public abstract T ReadValue();
    }

    public class ButtonControl
    {
        bool pressed;
        int changedFrame = -1;

        /// Setting it between frames makes wasPressedThisFrame or wasReleasedThisFrame true for the next frame.
        public bool isPressed
        {
            get => pressed;
            // The setter exists only in this stub: in the Input System, isPressed is read-only and
            // follows device input, so here tests drive each button by assigning it.
            set
            {
                if (pressed == value) return;
                pressed = value;
                changedFrame = Time.frameCount;
            }
        }
        public bool wasPressedThisFrame => pressed && changedFrame == Time.frameCount;
        public bool wasReleasedThisFrame => !pressed && changedFrame == Time.frameCount;
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control : InputControl<Vector2>
    {
        public Vector2 value { get; set; }
        public override Vector2 ReadValue() => value;
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public class Keyboard
    {
        public static Keyboard current { get; set; }
        public KeyControl leftShiftKey { get; } = new KeyControl();
        public KeyControl rightShiftKey { get; } = new KeyControl();
    }

    public class Pointer
    {
        public Vector2Control position { get; } = new Vector2Control();
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; set; }
        public ButtonControl rightButton { get; } = new ButtonControl();
    }
}
