// Stand-in for the engine's UnityEngine.UI assembly, not the engine's UI: only the components and
// members that the plugin and its tests call. It keeps the real assembly's name, so the built
// plugin binds to the real one inside the game.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick { get; private set; } = new UnityEvent();

        // As in the engine, listeners added at run time are not copied to a clone.
        protected override Component Copy()
        {
            var copy = (Button)base.Copy();
            copy.onClick = new UnityEvent();
            return copy;
        }
    }

    public class Text : MonoBehaviour
    {
        public string text { get; set; }
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
    }

    public class LayoutGroup : MonoBehaviour { }
}
