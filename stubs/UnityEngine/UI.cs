// Stand-in for Unity's UnityEngine.Events and UnityEngine.UI Button: click events, interactable state and colours.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }

        internal UnityEvent Copy()
        {
            return new UnityEvent { listeners = new List<UnityAction>(listeners) };
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;

        /// <summary>
        /// Leaves out Unity's disabledColor, colorMultiplier and fadeDuration.
        /// </summary>
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f)
        };
    }

    public class Button : MonoBehaviour
    {
        [SerializeField] private UnityEvent clickEvent = new UnityEvent();
        [SerializeField] private bool isInteractable = true;
        [SerializeField] private ColorBlock colorBlock = ColorBlock.defaultColorBlock;

        public UnityEvent onClick => clickEvent;

        public bool interactable
        {
            get => isInteractable;
            // The value is only stored. Unity's Button ignores clicks and shows its disabled tint
            // while this is false.
            set => isInteractable = value;
        }

        public ColorBlock colors
        {
            get => colorBlock;
            set => colorBlock = value;
        }
    }
}
