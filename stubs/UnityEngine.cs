/*
 * Stand-in for the game engine (UnityEngine): a plain replacement that lets the mod's code run, not
 * the engine. Objects, GameObjects and components; frames (Engine.Frame) that advance the time, hand
 * out the keys pressed for that frame and call each live MonoBehaviour's Update and then OnGUI;
 * and IMGUI drawn as text for a person to read in a terminal, with its buttons and text fields
 * numbered so that a click or typed text can be handed to the next pass. A prefab here is a
 * GameObject that is not active; Instantiate places an active copy in the world.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class Object
    {
        private bool _destroyed;

        public virtual string name { get; set; }

        /// A destroyed object (or one on a destroyed GameObject) counts as null.
        internal virtual bool IsAlive { get { return !_destroyed; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || !a.IsAlive, bNull = b is null || !b.IsAlive;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return base.Equals(other); }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// As in the engine, the object is destroyed at the end of the frame (or, between frames,
        /// at the end of the next one).
        public static void Destroy(Object obj)
        {
            if (!(obj is null)) Engine.Doomed.Add(obj);
        }

        internal void DestroyNow()
        {
            _destroyed = true;
            if (this is GameObject go) GameObject.Live.Remove(go);
        }

        /// The components of type T on the active objects in the world (prefabs left out).
        public static T[] FindObjectsOfType<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (GameObject go in GameObject.Live.ToArray())
            {
                T c = go.GetComponent<T>();
                if (go.activeInHierarchy && c != null) found.Add(c);
            }
            return found.ToArray();
        }

        /// An active copy of the object, with a copy of each of its components; each copied
        /// MonoBehaviour wakes as a new one does.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = new GameObject(original.name + "(Clone)");
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component c in original.Components)
            {
                if (c is Transform) continue;
                Component k = (Component)((Object)c).MemberwiseClone();
                k.gameObject = copy;
                copy.Components.Add(k);
            }
            foreach (Component c in copy.Components.ToArray())
            {
                if (c is MonoBehaviour b) Engine.Wake(b);
            }
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        private bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Live.Add(this);
        }

        public Transform transform { get; private set; }
        public bool activeInHierarchy { get { return _active && this != null; } }
        public void SetActive(bool value) { _active = value; }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component c in Components)
            {
                if (c is T t) return t;
            }
            return null;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        /// Adds the component; a MonoBehaviour's Awake runs at once, as the engine does.
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            Components.Add(c);
            if (c is MonoBehaviour b) Engine.Wake(b);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        internal override bool IsAlive { get { return base.IsAlive && gameObject.IsAlive; } }
        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }
    public class Collider : Component { }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.Euler(0f, 0f, 0f);
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
    }

    /// The host's part of the engine: frames.
    public static class Engine
    {
        private static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> Doomed = new List<Object>();

        /// A behaviour on an inactive object (a prefab) does not wake and gets no frames.
        internal static void Wake(MonoBehaviour b)
        {
            if (!b.gameObject.activeInHierarchy) return;
            Behaviours.Add(b);
            Call(b, "Awake");
        }

        private static void Call(MonoBehaviour b, string method)
        {
            MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null && m.GetParameters().Length == 0) m.Invoke(b, null);
        }

        /// One frame: time moves on by the given seconds, the keys pressed since the last frame go
        /// down, every live MonoBehaviour's Update runs, and then its OnGUI, with a KeyDown event
        /// for a key that went down; last, what was destroyed goes.
        public static void Frame(float seconds = 1f / 60f)
        {
            Time.unscaledTime += seconds;
            Time.frameCount++;
            Input.BeginFrame();
            Behaviours.RemoveAll(b => b == null);
            foreach (MonoBehaviour b in Behaviours.ToArray())
            {
                if (b.gameObject.activeInHierarchy) Call(b, "Update");
            }
            Event.current = Input.KeyEvent();
            foreach (MonoBehaviour b in Behaviours.ToArray())
            {
                if (b.gameObject.activeInHierarchy) Call(b, "OnGUI");
            }
            Event.current = null;
            foreach (Object obj in Doomed) obj.DestroyNow();
            Doomed.Clear();
        }
    }

    public static class Time
    {
        public static float unscaledTime;
        public static int frameCount;
    }

    public static class Debug
    {
        public static void Log(object message) { System.Console.WriteLine(message); }
    }

    public enum KeyCode
    {
        None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, Escape, Delete,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, LeftCommand, RightCommand
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Pending = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();

        /// Host: these keys go down together on the next frame and are let go after it.
        public static void Press(params KeyCode[] keys) { Pending.UnionWith(keys); }

        internal static void BeginFrame()
        {
            Held.Clear();
            Held.UnionWith(Pending);
            Pending.Clear();
        }

        /// Every key here is held for one frame only, so a held key went down on this frame.
        public static bool GetKeyDown(KeyCode key) { return Held.Contains(key); }
        public static bool GetKey(KeyCode key) { return Held.Contains(key); }

        internal static Event KeyEvent()
        {
            foreach (KeyCode k in Held)
            {
                if (k < KeyCode.LeftShift)   // the keys before LeftShift are not modifiers
                {
                    return new Event
                    {
                        type = EventType.KeyDown,
                        keyCode = k,
                        shift = GetKey(KeyCode.LeftShift) || GetKey(KeyCode.RightShift),
                        control = GetKey(KeyCode.LeftControl) || GetKey(KeyCode.RightControl),
                        alt = GetKey(KeyCode.LeftAlt) || GetKey(KeyCode.RightAlt)
                    };
                }
            }
            return new Event { type = EventType.Repaint };
        }
    }

    public enum EventType { KeyDown, Repaint, Used }

    public sealed class Event
    {
        public static Event current;
        public EventType type;
        public KeyCode keyCode;
        public bool shift, control, alt;
        public void Use() { type = EventType.Used; }
    }

    public static class GUIUtility
    {
        public static int keyboardControl;
    }

    public sealed class GUILayoutOption { }

    /// IMGUI as text: a pass lays out lines, a horizontal group on one line; each button and text
    /// field gets a number, by which the host clicks it or types into it on the next pass.
    public static class GUILayout
    {
        private static readonly StringBuilder Text = new StringBuilder();
        private static List<string> _row;
        private static int _id, _click = -1, _typeAt = -1;
        private static string _typed;

        /// Host: the button with this number is clicked on the next pass.
        public static void Click(int id) { _click = id; }

        /// Host: this text is typed into the field with this number on the next pass.
        public static void Type(int id, string text) { _typeAt = id; _typed = text; }

        public static bool Pending { get { return _click >= 0 || _typeAt >= 0; } }

        public static void BeginPass() { Text.Clear(); _id = 0; }

        public static string EndPass()
        {
            _click = _typeAt = -1;
            return Text.ToString();
        }

        public static void Heading(string text) { Text.AppendLine(text); }

        private static void Put(string item)
        {
            if (_row != null) _row.Add(item);
            else Text.AppendLine("  " + item);
        }

        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { _row = new List<string>(); }

        public static void EndHorizontal()
        {
            List<string> row = _row;
            _row = null;
            if (row != null) Put(string.Join("  ", row));
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            int id = ++_id;
            Put("[" + id + ": " + text + "]");
            return id == _click;
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            int id = ++_id;
            if (id == _typeAt) text = _typed;
            Put("[" + id + ": \"" + text + "\"]");
            return text;
        }

        public static void Label(string text, params GUILayoutOption[] options) { Put(text); }
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption MinWidth(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 operator *(Vector2 v, float f) { return new Vector2(v.x * f, v.y * f); }
    }

    public struct Vector3 : IFormattable
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator *(Vector3 v, float f) { return new Vector3(v.x * f, v.y * f, v.z * f); }
        public override string ToString() { return ToString("F1", null); }

        public string ToString(string format, IFormatProvider provider)
        {
            provider = provider ?? System.Globalization.CultureInfo.InvariantCulture;
            return "(" + x.ToString(format, provider) + ", " + y.ToString(format, provider) + ", " + z.ToString(format, provider) + ")";
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        /// Rotations in degrees about z, then x, then y.
        public static Quaternion Euler(float x, float y, float z)
        {
            double r = Math.PI / 360.0;
            double cx = Math.Cos(x * r), sx = Math.Sin(x * r), cy = Math.Cos(y * r), sy = Math.Sin(y * r), cz = Math.Cos(z * r), sz = Math.Sin(z * r);
            return new Quaternion
            {
                x = (float)(sx * cy * cz + cx * sy * sz),
                y = (float)(cx * sy * cz - sx * cy * sz),
                z = (float)(cx * cy * sz - sx * sy * cz),
                w = (float)(cx * cy * cz + sx * sy * sz)
            };
        }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
    }

    public static class Random
    {
        private static readonly System.Random Source = new System.Random();

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = Source.NextDouble() * 2 * Math.PI, radius = Math.Sqrt(Source.NextDouble());
                return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
            }
        }

        public static int Range(int min, int max) { return Source.Next(min, max); }
    }
}
