// Stand-in for the engine's UI Toolkit (UnityEngine.UIElements): an element tree loaded from UXML, styles as stored, events that trickle down and bubble up; nothing is drawn.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<TEvent>(TEvent evt);

    public enum TrickleDown
    {
        NoTrickleDown,
        TrickleDown
    }

    public enum DisplayStyle
    {
        Flex,
        None
    }

    public enum StyleKeyword
    {
        Undefined,
        Null,
        Auto,
        None,
        Initial
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class UxmlElementAttribute : Attribute
    {
    }

    // ---- Events ----

    public class EventBase : IDisposable
    {
        public VisualElement target { get; set; }
        public VisualElement currentTarget { get; internal set; }
        public bool isPropagationStopped { get; private set; }

        public void StopPropagation()
        {
            isPropagationStopped = true;
        }

        public void Dispose()
        {
        }
    }

    public class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        /// <summary>
        /// GetPooled always makes a new event and Dispose does nothing, unlike Unity, which hands
        /// events out from a pool and takes them back on Dispose.
        /// </summary>
        public static T GetPooled()
        {
            return new T();
        }
    }

    public class PointerEventBase<T> : EventBase<T> where T : PointerEventBase<T>, new()
    {
        // Set by the sender; localPosition is relative to the target element.
        public Vector3 localPosition { get; set; }
        public Vector3 position { get; set; }
    }

    public class PointerDownEvent : PointerEventBase<PointerDownEvent>
    {
    }

    public class ClickEvent : PointerEventBase<ClickEvent>
    {
    }

    public class TransitionEndEvent : EventBase<TransitionEndEvent>
    {
    }

    public abstract class CallbackEventHandler
    {
        readonly List<(Type type, Delegate callback, TrickleDown phase, Action<EventBase> invoke)> callbacks = new List<(Type, Delegate, TrickleDown, Action<EventBase>)>();

        public void RegisterCallback<TEvent>(EventCallback<TEvent> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEvent : EventBase
        {
            if (callback == null || Find(typeof(TEvent), callback, useTrickleDown) >= 0)
            {
                return;
            }
            callbacks.Add((typeof(TEvent), callback, useTrickleDown, e => callback((TEvent)e)));
        }

        public void UnregisterCallback<TEvent>(EventCallback<TEvent> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEvent : EventBase
        {
            int index = Find(typeof(TEvent), callback, useTrickleDown);
            if (index >= 0)
            {
                callbacks.RemoveAt(index);
            }
        }

        int Find(Type type, Delegate callback, TrickleDown phase)
        {
            return callbacks.FindIndex(c => c.type == type && c.phase == phase && Equals(c.callback, callback));
        }

        // Dispatched at once: trickle down from the root to the target's parent, all callbacks at the target, then bubble up to the root.
        public void SendEvent(EventBase e)
        {
            if (e == null)
            {
                return;
            }
            var self = this as VisualElement;
            e.target = self;
            var ancestors = new List<VisualElement>();
            for (var p = self?.parent; p != null; p = p.parent)
            {
                ancestors.Add(p);
            }
            for (int i = ancestors.Count - 1; i >= 0 && !e.isPropagationStopped; i--)
            {
                ancestors[i].Invoke(e, TrickleDown.TrickleDown);
            }
            if (!e.isPropagationStopped)
            {
                Invoke(e, null);
            }
            for (int i = 0; i < ancestors.Count && !e.isPropagationStopped; i++)
            {
                ancestors[i].Invoke(e, TrickleDown.NoTrickleDown);
            }
            e.currentTarget = null;
            if (self is Button button && e is ClickEvent)
            {
                button.Click();
            }
        }

        void Invoke(EventBase e, TrickleDown? phase)
        {
            e.currentTarget = this as VisualElement;
            foreach (var c in callbacks.ToArray())
            {
                if (c.type.IsInstanceOfType(e) && (phase == null || c.phase == phase))
                {
                    c.invoke(e);
                }
            }
        }
    }

    // ---- Elements ----

    public class VisualElement : CallbackEventHandler
    {
        readonly List<VisualElement> kids = new List<VisualElement>();
        readonly InlineStyle inlineStyle;

        public VisualElement()
        {
            inlineStyle = new InlineStyle(this);
        }

        public string name { get; set; }
        public VisualElement parent { get; private set; }
        public bool visible { get; set; } = true;
        public IStyle style => inlineStyle;
        public IResolvedStyle resolvedStyle => inlineStyle;
        public int childCount => kids.Count;
        public VisualElement this[int index] => kids[index];
        public IEnumerable<VisualElement> children => kids;

        public IEnumerable<VisualElement> Children()
        {
            return kids;
        }

        public int IndexOf(VisualElement element)
        {
            return kids.IndexOf(element);
        }

        public void Add(VisualElement child)
        {
            if (child == null)
            {
                throw new ArgumentNullException(nameof(child));
            }
            child.RemoveFromHierarchy();
            child.parent = this;
            kids.Add(child);
        }

        public void Remove(VisualElement child)
        {
            if (child == null || child.parent != this)
            {
                throw new ArgumentException("The element is not a child of this element.");
            }
            kids.Remove(child);
            child.parent = null;
        }

        public void RemoveFromHierarchy()
        {
            parent?.Remove(this);
        }

        public void Clear()
        {
            foreach (var child in kids)
            {
                child.parent = null;
            }
            kids.Clear();
        }

        public void BringToFront()
        {
            if (parent != null)
            {
                parent.kids.Remove(this);
                parent.kids.Add(this);
            }
        }

        public override string ToString()
        {
            return GetType().Name + " " + name;
        }
    }

    public class TextElement : VisualElement
    {
        public string text { get; set; } = "";
    }

    public class Label : TextElement
    {
    }

    public class Button : TextElement
    {
        public event Action clicked;

        public Button()
        {
        }

        public Button(Action clickEvent)
        {
            clicked += clickEvent;
        }

        internal void Click()
        {
            clicked?.Invoke();
        }
    }

    public class TemplateContainer : VisualElement
    {
    }

    public static class UQueryExtensions
    {
        // Depth-first, the element itself first; className is accepted but not checked (classes are not kept).
        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
        {
            if (e == null)
            {
                return null;
            }
            if (e is T match && (name == null || e.name == name))
            {
                return match;
            }
            foreach (var child in e.Children())
            {
                var found = child.Q<T>(name, className);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static VisualElement Q(this VisualElement e, string name = null, string className = null)
        {
            return e.Q<VisualElement>(name, className);
        }
    }

    // ---- Styles ----

    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }
        StyleFloat opacity { get; set; }
        StyleBackground backgroundImage { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
    }

    public interface IResolvedStyle
    {
        float width { get; }
        float height { get; }
        float opacity { get; }
        DisplayStyle display { get; }
    }

    // Values as stored (unset reads as keyword Null); a change of opacity ends its transition at once with a TransitionEndEvent.
    sealed class InlineStyle : IStyle, IResolvedStyle
    {
        readonly VisualElement owner;
        StyleFloat opacityValue = new StyleFloat(StyleKeyword.Null);

        public InlineStyle(VisualElement owner)
        {
            this.owner = owner;
        }

        public StyleEnum<DisplayStyle> display { get; set; } = new StyleEnum<DisplayStyle>(StyleKeyword.Null);
        public StyleBackground backgroundImage { get; set; } = new StyleBackground(StyleKeyword.Null);
        public StyleLength width { get; set; } = new StyleLength(StyleKeyword.Null);
        public StyleLength height { get; set; } = new StyleLength(StyleKeyword.Null);

        public StyleFloat opacity
        {
            get
            {
                return opacityValue;
            }
            set
            {
                // The event goes out for any change of the resolved value, whether or not a
                // transition is set on the element, whereas Unity sends TransitionEndEvent only
                // when a declared transition on that property finishes.
                float before = ResolvedOpacity(opacityValue);
                opacityValue = value;
                if (ResolvedOpacity(value) != before)
                {
                    using (var e = TransitionEndEvent.GetPooled())
                    {
                        owner.SendEvent(e);
                    }
                }
            }
        }

        static float ResolvedOpacity(StyleFloat f)
        {
            return f.keyword == StyleKeyword.Undefined ? f.value : 1f;
        }

        static float ResolvedLength(StyleLength l)
        {
            return l.keyword == StyleKeyword.Undefined ? l.value.value : 0f;
        }

        /// <summary>
        /// No layout runs, so resolved width and height are the inline lengths, or 0 when unset,
        /// and keyword values resolve to 1 for opacity and Flex for display, unlike Unity, where
        /// resolvedStyle comes from the computed layout and the style sheets.
        /// </summary>
        float IResolvedStyle.width => ResolvedLength(width);
        float IResolvedStyle.height => ResolvedLength(height);
        float IResolvedStyle.opacity => ResolvedOpacity(opacityValue);
        DisplayStyle IResolvedStyle.display => display.keyword == StyleKeyword.Undefined ? display.value : DisplayStyle.Flex;
    }

    public struct StyleEnum<T> : IEquatable<StyleEnum<T>> where T : struct, Enum
    {
        public StyleEnum(T v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleEnum(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
        }

        public T value { get; }
        public StyleKeyword keyword { get; }

        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.Equals(b);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !a.Equals(b);
        public bool Equals(StyleEnum<T> other) => keyword == other.keyword && EqualityComparer<T>.Default.Equals(value, other.value);
        public override bool Equals(object obj) => obj is StyleEnum<T> other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(keyword, value);
        public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();
    }

    public struct StyleFloat : IEquatable<StyleFloat>
    {
        public StyleFloat(float v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleFloat(StyleKeyword keyword)
        {
            value = 0f;
            this.keyword = keyword;
        }

        public float value { get; }
        public StyleKeyword keyword { get; }

        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
        public static bool operator ==(StyleFloat a, StyleFloat b) => a.Equals(b);
        public static bool operator !=(StyleFloat a, StyleFloat b) => !a.Equals(b);
        public bool Equals(StyleFloat other) => keyword == other.keyword && value == other.value;
        public override bool Equals(object obj) => obj is StyleFloat other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(keyword, value);
        public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString(CultureInfo.InvariantCulture) : keyword.ToString();
    }

    public struct Length
    {
        public Length(float value)
        {
            this.value = value;
        }

        public float value { get; }

        public static implicit operator Length(float v) => new Length(v);
    }

    public struct StyleLength
    {
        public StyleLength(Length v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleLength(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
        }

        public Length value { get; }
        public StyleKeyword keyword { get; }

        public static implicit operator StyleLength(float v) => new StyleLength(new Length(v));
        public static implicit operator StyleLength(Length v) => new StyleLength(v);
    }

    public struct Background
    {
        public Texture2D texture { get; set; }
    }

    public struct StyleBackground
    {
        public StyleBackground(Texture2D texture)
        {
            value = new Background { texture = texture };
            keyword = StyleKeyword.Undefined;
        }

        public StyleBackground(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
        }

        public Background value { get; }
        public StyleKeyword keyword { get; }

        public static implicit operator StyleBackground(Texture2D texture) => new StyleBackground(texture);
    }

    // ---- UXML ----

    public class VisualTreeAsset : UnityEngine.Object
    {
        static readonly Dictionary<string, Type> builtIns = new Dictionary<string, Type>
        {
            ["VisualElement"] = typeof(VisualElement),
            ["Label"] = typeof(Label),
            ["Button"] = typeof(Button),
            ["TemplateContainer"] = typeof(TemplateContainer),
            ["TextElement"] = typeof(TextElement),
        };
        static readonly ConcurrentDictionary<string, Type> customTypes = new ConcurrentDictionary<string, Type>();

        XElement document;

        public static VisualTreeAsset FromFile(string path)
        {
            var asset = new VisualTreeAsset { document = XDocument.Load(path).Root };
            asset.name = Path.GetFileNameWithoutExtension(path);
            return asset;
        }

        // A new container with a fresh copy of the top-level elements on every call.
        public TemplateContainer Instantiate()
        {
            var container = new TemplateContainer();
            if (document != null)
            {
                AddChildren(document, container);
            }
            return container;
        }

        static void AddChildren(XElement xml, VisualElement parent)
        {
            foreach (var x in xml.Elements())
            {
                // Only the local name is used, so the XML namespace prefix is dropped and an
                // unqualified tag matches the first loaded VisualElement type of that short name,
                // unlike Unity, which resolves a tag through its namespace.
                string typeName = x.Name.LocalName;
                // Style and Template elements are skipped, so referenced style sheets are never
                // applied, unlike Unity's loader.
                if (typeName == "Style" || typeName == "Template")
                {
                    continue;
                }
                var element = Create(typeName);
                foreach (var attribute in x.Attributes())
                {
                    // Only name, text and style are read; every other attribute, such as class, is
                    // ignored, unlike Unity, which sets each declared UXML attribute.
                    switch (attribute.Name.LocalName)
                    {
                        case "name":
                            element.name = attribute.Value;
                            break;
                        case "text":
                            if (element is TextElement textElement)
                            {
                                textElement.text = attribute.Value;
                            }
                            break;
                        case "style":
                            ApplyInlineStyle(element.style, attribute.Value);
                            break;
                    }
                }
                AddChildren(x, element);
                parent.Add(element);
            }
        }

        static VisualElement Create(string typeName)
        {
            if (!builtIns.TryGetValue(typeName, out var type) && !customTypes.TryGetValue(typeName, out type))
            {
                bool qualified = typeName.Contains('.');
                type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes).FirstOrDefault(t =>
                    typeof(VisualElement).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null
                    && (qualified ? t.FullName == typeName : t.Name == typeName));
                if (type == null)
                {
                    throw new InvalidOperationException("UXML: no VisualElement type named '" + typeName + "'.");
                }
                customTypes[typeName] = type;
            }
            return (VisualElement)Activator.CreateInstance(type);
        }

        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        // Only display, opacity, width and height (px) are read; other properties are ignored.
        static void ApplyInlineStyle(IStyle style, string text)
        {
            foreach (var declaration in text.Split(';'))
            {
                int colon = declaration.IndexOf(':');
                if (colon < 0)
                {
                    continue;
                }
                string property = declaration.Substring(0, colon).Trim().ToLowerInvariant();
                string value = declaration.Substring(colon + 1).Trim().ToLowerInvariant();
                switch (property)
                {
                    case "display":
                        if (value == "none" || value == "flex")
                        {
                            style.display = value == "none" ? DisplayStyle.None : DisplayStyle.Flex;
                        }
                        break;
                    case "opacity":
                        if (TryNumber(value, out float opacity))
                        {
                            style.opacity = opacity;
                        }
                        break;
                    case "width":
                        if (TryNumber(value, out float width))
                        {
                            style.width = width;
                        }
                        break;
                    case "height":
                        if (TryNumber(value, out float height))
                        {
                            style.height = height;
                        }
                        break;
                }
            }
        }

        static bool TryNumber(string text, out float number)
        {
            if (text.EndsWith("px"))
            {
                text = text.Substring(0, text.Length - 2).Trim();
            }
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }
    }

    public class UIDocument : MonoBehaviour
    {
        public VisualTreeAsset visualTreeAsset;
        VisualElement root;
        VisualTreeAsset builtFrom;

        // Built on first access; if visualTreeAsset is changed later, the root keeps its identity and its content is rebuilt.
        public VisualElement rootVisualElement
        {
            get
            {
                if (root == null)
                {
                    var owner = gameObject;
                    root = new TemplateContainer { name = (object)owner != null ? owner.name : "UIDocument" };
                }
                if (!ReferenceEquals(builtFrom, visualTreeAsset))
                {
                    root.Clear();
                    if ((object)visualTreeAsset != null)
                    {
                        foreach (var child in visualTreeAsset.Instantiate().Children().ToList())
                        {
                            root.Add(child);
                        }
                    }
                    builtFrom = visualTreeAsset;
                }
                return root;
            }
        }
    }
}
