// Stand-in for Unity's drawing, animation and sound (a renderer), Unity UI and TextMeshPro: the components hold
// their values and nothing is drawn or played. Animator.WasTriggered is the host's part.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A blank placeholder for art.</summary>
    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Canvas : Behaviour, IRectComponent
    {
        public int sortingOrder;
    }

    public class CanvasGroup : Behaviour, IRectComponent
    {
        public float alpha = 1f;
    }

    public struct AnimatorStateInfo
    {
        public float length;
        /// <summary>
        /// Always false here; Unity's IsName is true when the current state has that name.
        /// </summary>
        public bool IsName(string name) => false;
    }

    public class Animator : Behaviour
    {
        [System.NonSerialized] readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        [System.NonSerialized] readonly HashSet<string> triggers = new HashSet<string>();

        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetTrigger(string name) => triggers.Add(name);
        public float GetFloat(string name) => parameters.TryGetValue(name, out object v) ? (float)v : 0f;
        public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && (bool)v;
        /// <summary>
        /// Gives a default state of length 0 for any layer, whereas Unity returns that layer's
        /// current state.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo();

        /// <summary>Whether SetTrigger(name) was called since the last time this was asked (host part).</summary>
        public bool WasTriggered(string name) => triggers.Remove(name);
    }

    public static class AudioSource
    {
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour, IRectComponent
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Slider : MonoBehaviour, IRectComponent
    {
        public float value;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
        public float fontSize = 36f;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
