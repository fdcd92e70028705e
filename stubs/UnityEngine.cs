// Stand-in for the Unity engine: a plain one, with objects, components and their hierarchy kept as
// data so the mod's code runs outside the game. Nothing is drawn; a camera renders nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        // Every object not yet destroyed, for Resources.FindObjectsOfTypeAll.
        internal static readonly List<Object> s_live = new List<Object>();

        public Object() { s_live.Add(this); }

        public string name { get; set; }

        // The engine defers this to the end of the frame; here it happens at once.
        public static void Destroy(Object obj)
        {
            // A destroyed Component only leaves the live list here and stays on its GameObject for
            // GetComponent, whereas Unity removes it.
            if (!s_live.Remove(obj) || !(obj is GameObject gameObject))
                return;

            foreach (Transform child in gameObject.transform)
                Destroy(child.gameObject);

            gameObject.transform.SetParent(null);
            gameObject.SendMessage("OnDestroy");
            s_live.RemoveAll(o => o is Component c && c.gameObject == gameObject);
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        // Components added while the object was inactive; they wake when it is activated.
        private readonly List<Component> _asleep = new List<Component>();

        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name;
            Type transformType = components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform);
            transform = (Transform)AddComponent(transformType);
            foreach (Type type in components.Where(t => t != transformType))
                AddComponent(type);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public int layer { get; set; }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            _components.Add(component);
            _asleep.Add(component);
            // Awake runs once the object itself is active, whatever its parents, while Unity waits
            // until it is active in the hierarchy.
            if (activeSelf)
                WakeUp();
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            // Deactivating calls nothing here, unlike Unity, which sends OnDisable to enabled
            // behaviours.
            activeSelf = value;
            if (value)
                WakeUp();
        }

        // Runs the named method, public or not, on each MonoBehaviour that has it.
        public void SendMessage(string methodName)
        {
            // A name that no behaviour has is skipped silently, where Unity's SendMessage by
            // default logs an error for a message with no receiver.
            foreach (MonoBehaviour behaviour in _components.OfType<MonoBehaviour>().ToList())
                Call(behaviour, methodName);
        }

        private void WakeUp()
        {
            List<Component> waking = _asleep.ToList();
            _asleep.Clear();
            foreach (MonoBehaviour behaviour in waking.OfType<MonoBehaviour>())
                Call(behaviour, "Awake");
        }

        private static void Call(MonoBehaviour behaviour, string methodName) =>
            behaviour.GetType()
                .GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                           null, Type.EmptyTypes, null)
                ?.Invoke(behaviour, null);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object { }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> _children = new List<Transform>();

        public Transform parent { get; private set; }

        /// <summary>
        /// worldPositionStays is ignored, as Transform keeps no position here.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            this.parent?._children.Remove(this);
            this.parent = parent;
            parent?._children.Add(this);
        }

        // The first child of that name.
        public Transform Find(string name) => _children.FirstOrDefault(c => c.gameObject.name == name);

        // Over a copy, so children can be destroyed while it runs.
        public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();
    }

    // Layout as plain data: nothing lays it out.
    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, anchoredPosition, sizeDelta;
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.s_live.OfType<T>().ToArray();

        /// <summary>
        /// Any path gives a new object named after it, where Unity returns a built-in asset.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        private static KeyCode s_down;

        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == s_down;

        // For the host: the key is down from now until the frame ends.
        public static void PressForFrame(KeyCode key) => s_down = key;

        public static void EndFrame() => s_down = KeyCode.None;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);
    }

    public class Font : Object { }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height) { }

        // With no renderer there are no pixels to read: the texture stays blank.
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public class RenderTexture : Object
    {
        public RenderTexture(int width, int height, int depth) { }

        public static RenderTexture active { get; set; }

        public void Release() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// rect and pivot are ignored here.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }

        // No renderer: draws nothing.
        public void Render() { }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }
}
