// Stand-in for the Unity engine, not Unity's code: the animator, audio, renderer and UI parts the
// game's scripts call. Nothing is drawn, animated or heard; their state is kept and can be read back.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public int layerCount = 1;
        readonly Dictionary<string, object> _params = new Dictionary<string, object>();
        AnimatorStateInfo[] _layers;

        public void SetBool(string name, bool value) { _params[name] = value; }
        public void SetFloat(string name, float value) { _params[name] = value; }
        public void SetTrigger(string name) { _params[name] = true; }
        /// <summary>
        /// An unknown parameter silently gives false here; Unity also returns false but logs a
        /// warning.
        /// </summary>
        public bool GetBool(string name) => _params.TryGetValue(name, out var v) && v is true;

        AnimatorStateInfo[] Layers => _layers ??= new AnimatorStateInfo[layerCount];

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => Layers[layerIndex];

        /// <summary>
        /// The state stays exactly as Play set it, time included, whereas in Unity normalizedTime
        /// advances as the state plays.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime) {
            Layers[layer] = new AnimatorStateInfo { fullPathHash = stateNameHash, normalizedTime = normalizedTime };
        }
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// Tells the host which source played, since no sound is made.
        /// </summary>
        public static event Action<AudioSource> played;
        public AudioClip clip;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop here, unlike Unity, where it turns false when the clip
        /// ends.
        /// </summary>
        public void Play() {
            isPlaying = true;
            played?.Invoke(this);
        }

        public void Stop() { isPlaying = false; }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        Material _material;

        /// <summary>
        /// The renderer's own copy of its shared material, made on the first read.
        /// </summary>
        public Material material => _material ??= new Material(sharedMaterial);
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public Material() { }
        public Material(Material source) {
            name = source.name;
            _floats = new Dictionary<string, float>(source._floats);
            _colors = new Dictionary<string, Color>(source._colors);
        }

        public float GetFloat(string name) => _floats.GetValueOrDefault(name);
        public void SetFloat(string name, float value) { _floats[name] = value; }
        public Color GetColor(string name) => _colors.GetValueOrDefault(name);
        public void SetColor(string name, Color value) { _colors[name] = value; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();
        readonly List<(Object target, Action<Object> call)> _persistent = new List<(Object, Action<Object>)>();

        public void AddListener(UnityAction call) { _listeners.Add(call); }

        /// <summary>
        /// A call set up with the asset, as in the inspector: a copy calls the copied target.
        /// </summary>
        public void AddPersistentListener<T>(T target, Action<T> call) where T : Object {
            _persistent.Add((target, o => call((T)o)));
        }

        public void Invoke() {
            foreach (var (target, call) in _persistent.ToArray()) { call(target); }
            foreach (var call in _listeners.ToArray()) { call(); }
        }

        internal UnityEvent Copy(Dictionary<Object, Object> map) {
            var copy = new UnityEvent();
            copy._persistent.AddRange(_persistent.Select(p => ((Object)Object.Map(p.target, map), p.call)));
            return copy;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour, IPointerClickHandler
    {
        public UnityEvent onClick = new UnityEvent();

        /// <summary>
        /// Invokes onClick unconditionally, unlike Unity, which ignores the click unless it is the
        /// left button and the button is active and interactable.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) { onClick.Invoke(); }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text;
    }

    public class TMP_InputField : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField] string _text = "";
        public UnityEvent onValueChanged = new UnityEvent();

        public string text {
            get => _text;
            set {
                if (value == _text) { return; }
                _text = value;
                onValueChanged.Invoke();
            }
        }
    }
}
