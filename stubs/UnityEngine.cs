// Stand-in for the Unity engine (namespace UnityEngine): only the members the game calls, plus what
// host/ needs to drive them (Engine: the frame step, scene builders for LoadLevel, and the records of
// what was logged, played or drawn). Not Unity's code; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        /// <summary>
        /// Prints the default float text, as in (1, 2); Unity prints each part with a fixed number
        /// of decimals.
        /// </summary>
        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }
        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
        public static float Distance(Vector3 a, Vector3 b) { Vector3 d = a - b; return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z); }
        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            double len = Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            double h = angle * Math.PI / 360, s = Math.Sin(h) / len;
            return new Quaternion((float)(axis.x * s), (float)(axis.y * s), (float)(axis.z * s), (float)Math.Cos(h));
        }

        // Unity's order: z, then x, then y
        public static Quaternion Euler(Vector3 e)
        {
            return AngleAxis(e.y, Vector3.up) * AngleAxis(e.x, new Vector3(1, 0, 0)) * AngleAxis(e.z, Vector3.forward);
        }

        public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(u, v) * 2;
            return v + t * q.w + Vector3.Cross(u, t);
        }

        public Vector3 eulerAngles
        {
            get
            {
                double m01 = 2 * (x * y - w * z), m11 = 1 - 2 * (x * x + z * z), m12 = 2 * (y * z - w * x);
                double m02 = 2 * (x * z + w * y), m22 = 1 - 2 * (x * x + y * y), m10 = 2 * (x * y + w * z);
                double m00 = 1 - 2 * (y * y + z * z), m20 = 2 * (x * z - w * y);
                double ex = Math.Asin(Math.Max(-1, Math.Min(1, -m12))), ey, ez;
                if (Math.Abs(m12) < 0.99999) { ey = Math.Atan2(m02, m22); ez = Math.Atan2(m10, m11); }
                else { ey = Math.Atan2(-m20, m00); ez = 0; }
                double r = 180 / Math.PI;
                return Transform.Normalize(new Vector3((float)(ex * r), (float)(ey * r), (float)(ez * r)));
            }
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) : this(r, g, b, 1) { }
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red { get { return new Color(1, 0, 0); } }
        public static Color white { get { return new Color(1, 1, 1); } }
        public override string ToString() { return "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")"; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public class SerializeField : Attribute { }

    public static class Mathf
    {
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float time;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 640 by 1136 here; in Unity these report the real screen or window size in
        /// pixels.
        /// </summary>
        public static int width = 640;
        public static int height = 1136;
    }

    public static class Debug
    {
        /// <summary>
        /// Appends to Engine.Log instead of writing to Unity's console; LogError differs only by
        /// its Error: prefix.
        /// </summary>
        public static void Log(object message) { Engine.Log.Add(message == null ? "Null" : message.ToString()); }
        public static void LogError(object message) { Log("Error: " + message); }
    }

    public class Object
    {
        internal bool destroyed;
        string sName = string.Empty;
        public virtual string name { get { return sName; } set { sName = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool bANull = (object)a == null || a.destroyed, bBNull = (object)b == null || b.destroyed;
            if (bANull || bBNull) return bANull && bBNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object o) { return o is Object && this == (Object)o; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name; }

        public static Object Instantiate(Object original) { return Engine.Instantiate(original); }
        public static void Destroy(Object obj) { if (obj != null) Engine.destroyQueue.Add(obj); }
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj is Component ? ((Component)obj).gameObject : obj as GameObject;
            go.bKeep = true;
        }
        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                Component c = go.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool bActive = true;
        internal bool bKeep;
        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.go = this;
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return bActive; } }
        public bool activeInHierarchy { get { return bActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public Animation animation { get { return GetComponent<Animation>(); } }

        public void SetActive(bool value)
        {
            if (value == bActive || destroyed) return;
            bool bWas = activeInHierarchy;
            bActive = value;
            if (!bWas && activeInHierarchy) Engine.Activate(this);
            if (bWas && !activeInHierarchy) Engine.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.go = this;
            components.Add(c);
            if (activeInHierarchy) Engine.Wake(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default(T);
            T t = GetComponent<T>();
            if (t != null) return t;
            foreach (Transform child in transform)
            {
                t = child.gameObject.GetComponentInChildren<T>();
                if (t != null) return t;
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.objects)
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null); }
        public void SendMessage(string methodName, object value)
        {
            bool bFound = false;
            foreach (Component c in components.ToArray())
            {
                MethodInfo m = Engine.FindMethod(c.GetType(), methodName);
                if (m == null || !(c is MonoBehaviour)) continue;
                bFound = true;
                ParameterInfo[] ps = m.GetParameters();
                object[] args = ps.Length == 0 ? null : new object[] { value == null || ps[0].ParameterType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, ps[0].ParameterType) };
                m.Invoke(c, args);
            }
            if (!bFound) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool bEnabled = true;
        public bool enabled
        {
            get { return bEnabled; }
            set
            {
                if (value == bEnabled) return;
                bEnabled = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null && mb.bAwoken && go.activeInHierarchy) Engine.Call(mb, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled { get { return bEnabled && go.activeInHierarchy; } }
    }

    public class YieldInstruction { }
    public class Coroutine : YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float fSeconds;
        public WaitForSeconds(float seconds) { fSeconds = seconds; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool bAwoken, bStarted;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Engine.Routine r = new Engine.Routine { owner = this, e = routine };
            if (r.Advance()) Engine.routines.Add(r);
            return new Coroutine();
        }

        public static void print(object message) { Debug.Log(message); }
    }

    public class Transform : Component, IEnumerable
    {
        Transform tParent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        Vector3 vEuler;

        internal static Vector3 Normalize(Vector3 v) { return new Vector3(Angle(v.x), Angle(v.y), Angle(v.z)); }
        static float Angle(float a)
        {
            // Besides wrapping into 0 up to 360, this snaps an angle within 0.001 of a whole
            // degree to it, so 89.9995 reads back as 90; Unity does not round Euler angles this
            // way.
            a %= 360;
            if (a < 0) a += 360;
            float r = (float)Math.Round(a);
            if (Math.Abs(a - r) < 0.001f) a = r;
            return a >= 360 ? 0 : a;
        }

        public Vector3 localEulerAngles { get { return vEuler; } set { vEuler = Normalize(value); } }
        public Quaternion localRotation { get { return Quaternion.Euler(vEuler); } set { vEuler = value.eulerAngles; } }
        public Quaternion rotation
        {
            get { return tParent == null ? localRotation : tParent.rotation * localRotation; }
            set { localRotation = tParent == null ? value : Quaternion.Inverse(tParent.rotation) * value; }
        }
        public Vector3 eulerAngles
        {
            get { return tParent == null ? vEuler : rotation.eulerAngles; }
            set { if (tParent == null) localEulerAngles = value; else rotation = Quaternion.Euler(value); }
        }
        public Vector3 position
        {
            get { return tParent == null ? localPosition : tParent.TransformPoint(localPosition); }
            set { localPosition = tParent == null ? value : tParent.InverseTransformPoint(value); }
        }
        public Vector3 lossyScale { get { return tParent == null ? localScale : Vector3.Scale(tParent.lossyScale, localScale); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 v)
        {
            Vector3 p = localRotation * Vector3.Scale(localScale, v) + localPosition;
            return tParent == null ? p : tParent.TransformPoint(p);
        }
        public Vector3 InverseTransformPoint(Vector3 v)
        {
            Vector3 p = Quaternion.Inverse(localRotation) * ((tParent == null ? v : tParent.InverseTransformPoint(v)) - localPosition);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }

        public Transform parent { get { return tParent; } set { SetParent(value, true); } }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool bWas = go.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            if (tParent != null) tParent.children.Remove(this);
            tParent = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            if (!bWas && go.activeInHierarchy) Engine.Activate(go);
            if (bWas && !go.activeInHierarchy) Engine.Deactivate(go);
        }
        internal void SetParentRaw(Transform p) { tParent = p; p.children.Add(this); }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int i) { return children[i]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                t = t.children.Find(c => c.name == part && !c.destroyed);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string name) { return Find(name); }

        public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
    }

    public class Material : Object
    {
        public Material(string name) { this.name = name; }
    }

    public class Texture : Object { }
    public class Texture2D : Texture
    {
        /// <summary>
        /// Names the texture by its size, as 320x100; Unity gives a new Texture2D an empty name.
        /// </summary>
        public Texture2D(int width, int height) { name = width + "x" + height; }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// Only logs the clip's name; Unity plays the clip once through this source.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { Engine.Log.Add("sound: " + clip.name); }
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    // 再生中のクリップの長さだけ isPlaying
    public class Animation : Behaviour
    {
        public Dictionary<string, float> clips = new Dictionary<string, float>();
        float fEnd = -1;
        public bool isPlaying { get { return Time.time < fEnd; } }
        public bool Play(string animation)
        {
            if (!clips.ContainsKey(animation)) return false;
            fEnd = Time.time + clips[animation];
            return true;
        }
    }

    public class Animator : Behaviour
    {
        public Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { bool b; return bools.TryGetValue(name, out b) && b; }
    }

    public static class Physics
    {
        /// <summary>
        /// Only active objects with a BoxCollider are tested, each as a box aligned to the world
        /// axes around its transformed center and sized by lossyScale, so the object's rotation is
        /// ignored; Unity's Raycast tests every collider shape, respects rotation and uses layers.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float fBest = float.MaxValue;
            foreach (GameObject go in Engine.objects)
            {
                BoxCollider bc = go.GetComponent<BoxCollider>();
                if (bc == null || !go.activeInHierarchy) continue;
                Vector3 c = go.transform.TransformPoint(bc.center), s = go.transform.lossyScale;
                float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z };
                float[] mid = { c.x, c.y, c.z }, half = { Math.Abs(s.x * bc.size.x) / 2, Math.Abs(s.y * bc.size.y) / 2, Math.Abs(s.z * bc.size.z) / 2 };
                float tMin = 0, tMax = maxDistance;
                bool bInside = true, bMiss = false;
                for (int i = 0; i < 3; i++)
                {
                    float lo = mid[i] - half[i], hi = mid[i] + half[i];
                    if (o[i] <= lo || o[i] >= hi) bInside = false;
                    if (Math.Abs(d[i]) < 1e-6f) { if (o[i] < lo || o[i] > hi) bMiss = true; continue; }
                    float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
                    tMin = Math.Max(tMin, Math.Min(t1, t2));
                    tMax = Math.Min(tMax, Math.Max(t1, t2));
                }
                if (bInside || bMiss || tMin > tMax || tMin >= fBest) continue;
                fBest = tMin;
                hitInfo.collider = bc;
                hitInfo.distance = tMin;
            }
            return hitInfo.collider != null;
        }
    }

    public static class GUI
    {
        /// <summary>
        /// Always returns false, so OnGUI code never sees a click; it only records the rectangle in
        /// Engine.Drawn, while Unity draws the button and returns true on the frame it is clicked.
        /// </summary>
        public static bool Button(Rect position, string text)
        {
            Engine.Drawn.Add("button " + position.width + "x" + position.height + " at " + position.x + "," + position.y);
            return false;
        }
    }

    public static class Social
    {
        /// <summary>
        /// Logs the score and reports success at once; Unity hands the score to the platform's
        /// social service, which calls back later and can report failure.
        /// </summary>
        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Engine.Log.Add("score: " + score + " to " + board);
            callback(true);
        }
    }

    public static class Application
    {
        public static string loadedLevelName = string.Empty;
        public static void LoadLevel(string name) { Engine.sNextScene = name; }
        /// <summary>
        /// Only logs the URL; Unity opens it in the browser or the matching app.
        /// </summary>
        public static void OpenURL(string url) { Engine.Log.Add("open: " + url); }
    }

    public static class Resources
    {
        /// <summary>
        /// Finds only a text file named path plus .txt in a Resources folder beside the program and
        /// returns it as a TextAsset; Unity's Resources.Load loads any asset type from the build's
        /// Resources folders.
        /// </summary>
        public static Object Load(string path)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            return File.Exists(file) ? new TextAsset { name = path, text = File.ReadAllText(file) } : null;
        }
    }

    // 値はファイルに即保存(パスは環境変数 PLAYERPREFS_FILE)
    public static class PlayerPrefs
    {
        static Dictionary<string, string> prefs;
        static string File { get { return Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "PlayerPrefs.json"; } }
        static Dictionary<string, string> Prefs
        {
            get
            {
                if (prefs == null)
                    prefs = System.IO.File.Exists(File) ? JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, string>();
                return prefs;
            }
        }
        internal static void Reload() { prefs = null; }
        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static string GetString(string key, string defaultValue) { string s; return Prefs.TryGetValue(key, out s) ? s : defaultValue; }
        /// <summary>
        /// Every value is kept as a string in one table, so GetInt on a key set by SetString parses
        /// that string and throws if it is not an integer; Unity keeps the types apart and returns
        /// the default there.
        /// </summary>
        public static int GetInt(string key, int defaultValue) { return HasKey(key) ? int.Parse(Prefs[key], CultureInfo.InvariantCulture) : defaultValue; }
        public static void SetString(string key, string value) { Prefs[key] = value; Save(); }
        public static void SetInt(string key, int value) { SetString(key, value.ToString(CultureInfo.InvariantCulture)); }
        public static void DeleteKey(string key) { Prefs.Remove(key); Save(); }
        public static void Save() { System.IO.File.WriteAllText(File, JsonSerializer.Serialize(Prefs)); }
    }

    public class WWW : IDisposable
    {
        /// <summary>
        /// Requests give up after 10 seconds and report an error; Unity's WWW has no timeout.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly Task<HttpResponseMessage> task;
        string sText, sError;

        public WWW(string url) { task = client.GetAsync(url); }

        // フレームが実時間より速く進むので、次のフレームで応答を待ち切る
        public bool isDone
        {
            get
            {
                ((IAsyncResult)task).AsyncWaitHandle.WaitOne();
                if (sText == null && sError == null)
                {
                    if (task.IsFaulted || task.IsCanceled) sError = task.Exception == null ? "timeout" : task.Exception.GetBaseException().Message;
                    else if (!task.Result.IsSuccessStatusCode) sError = ((int)task.Result.StatusCode).ToString();
                    else sText = task.Result.Content.ReadAsStringAsync().Result;
                }
                return true;
            }
        }
        public string text { get { return isDone && sText != null ? sText : string.Empty; } }
        public string error { get { return isDone ? sError : null; } }
        public void Dispose() { if (task.IsCompletedSuccessfully) task.Result.Dispose(); }
    }

    // Unity の代わりにフレームを進める(host/ とテストが使う)
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Routine> routines = new List<Routine>();
        internal static string sNextScene;
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        public static float fStep = 1 / 30f;
        public static readonly List<string> Log = new List<string>();    // Debug.Log, sounds, URLs, score
        public static readonly List<string> Drawn = new List<string>();  // OnGUI of the last frame
        public static IEnumerable<GameObject> Objects { get { return objects.ToArray(); } }
        public static bool Busy { get { return routines.Count > 0 || sNextScene != null; } }

        public static void AddScene(string name, Action build) { scenes[name] = build; }

        // アプリがバックグラウンドへ(true)/復帰(false)
        public static void ApplicationPause(bool pause)
        {
            foreach (MonoBehaviour mb in Behaviours()) Call(mb, "OnApplicationPause", pause);
        }

        public static void LoadScene(string name)
        {
            sNextScene = null;
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null && !go.bKeep) DestroyNow(go);
            routines.RemoveAll(r => r.owner.destroyed);
            Application.loadedLevelName = name;
            scenes[name]();
        }

        // 全オブジェクトを消して最初の状態に戻す(テスト用)
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null) DestroyNow(go);
            objects.Clear();
            destroyQueue.Clear();
            routines.Clear();
            Log.Clear();
            Drawn.Clear();
            sNextScene = null;
            Time.time = 0;
            PlayerPrefs.Reload();
        }

        public static void Step()
        {
            // Time.deltaTime is always fStep, 1/30 s unless changed, and Time.time grows by the
            // same amount per Step, so neither follows the wall clock as in Unity.
            Time.deltaTime = fStep;
            Time.time += fStep;
            List<MonoBehaviour> live = Behaviours();
            foreach (MonoBehaviour mb in live)
                if (!mb.bStarted && mb.isActiveAndEnabled && !mb.destroyed) { mb.bStarted = true; Call(mb, "Start"); }
            foreach (MonoBehaviour mb in live)
                if (mb.bStarted && mb.isActiveAndEnabled && !mb.destroyed) Call(mb, "Update");
            foreach (Routine r in routines.ToArray())
                if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy || !r.Advance()) routines.Remove(r);
            Drawn.Clear();
            // OnGUI runs once per frame here, after the coroutines; Unity calls it at least twice
            // per frame, once for each GUI event such as layout and repaint.
            foreach (MonoBehaviour mb in Behaviours()) Call(mb, "OnGUI");
            foreach (Object o in destroyQueue.ToArray()) DestroyNow(o);
            destroyQueue.Clear();
            if (sNextScene != null) LoadScene(sNextScene);
        }

        static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is MonoBehaviour && ((MonoBehaviour)c).bEnabled) list.Add((MonoBehaviour)c);
            return list;
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            MethodInfo m;
            if (methods.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length <= 1) { m = mi; break; }
            methods[key] = m;
            return m;
        }

        internal static void Call(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return;
            try { m.Invoke(mb, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        internal static void Wake(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || mb.destroyed || !mb.go.activeInHierarchy) return;
            if (!mb.bAwoken) { mb.bAwoken = true; Call(mb, "Awake"); }
            if (mb.bEnabled && !mb.destroyed) Call(mb, "OnEnable");
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray()) Wake(c);
            foreach (Transform t in go.transform)
                if (t.gameObject.bActive) Activate(t.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour && ((MonoBehaviour)c).bAwoken && ((MonoBehaviour)c).bEnabled) Call((MonoBehaviour)c, "OnDisable");
            foreach (Transform t in go.transform)
                if (t.gameObject.bActive) Deactivate(t.gameObject);
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            GameObject go = o as GameObject;
            if (go == null)
            {
                Component c = (Component)o;
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && mb.bAwoken)
                {
                    if (mb.isActiveAndEnabled) Call(mb, "OnDisable");
                    Call(mb, "OnDestroy");
                }
                c.destroyed = true;
                c.go.components.Remove(c);
                return;
            }
            if (go.activeInHierarchy) Deactivate(go);
            DestroyTree(go);
            if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform t in go.transform) DestroyTree(t.gameObject);
            foreach (Component c in go.components)
            {
                if (c is MonoBehaviour && ((MonoBehaviour)c).bAwoken) Call((MonoBehaviour)c, "OnDestroy");
                c.destroyed = true;
            }
            go.destroyed = true;
            objects.Remove(go);
        }

        internal static Object Instantiate(Object original)
        {
            GameObject src = original is Component ? ((Component)original).gameObject : (GameObject)original;
            Dictionary<object, object> map = new Dictionary<object, object>();
            GameObject copy = Copy(src, map);
            copy.name = src.name + "(Clone)";
            if (src.transform.parent != null)
            {
                copy.transform.localPosition = src.transform.position;
                copy.transform.rotation = src.transform.rotation;
            }
            foreach (KeyValuePair<object, object> pair in map)
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
            SetActive(src, copy);
            if (copy.bActive) Activate(copy);
            return (Object)map[original];
        }

        static GameObject Copy(GameObject src, Dictionary<object, object> map)
        {
            GameObject dst = new GameObject(src.name);
            dst.bActive = false;
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.transform.localPosition = src.transform.localPosition;
            dst.transform.localEulerAngles = src.transform.localEulerAngles;
            dst.transform.localScale = src.transform.localScale;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType());
                n.go = dst;
                if (c is Behaviour) ((Behaviour)n).bEnabled = ((Behaviour)c).bEnabled;
                dst.components.Add(n);
                map[c] = n;
            }
            foreach (Transform t in src.transform) Copy(t.gameObject, map).transform.SetParentRaw(dst.transform);
            return dst;
        }

        static void SetActive(GameObject src, GameObject dst)
        {
            dst.bActive = src.bActive;
            for (int i = 0; i < src.transform.childCount; i++) SetActive(src.transform.GetChild(i).gameObject, dst.transform.GetChild(i).gameObject);
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
        {
            // Copies every instance field declared below MonoBehaviour, private or not; Unity's
            // Instantiate copies only serialized fields, public or marked SerializeField, and the
            // clone's other fields keep their initial values.
            for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        // 複製はテンプレートとリストやイベントを共有しない
        static object CopyValue(object v, Dictionary<object, object> map)
        {
            object m;
            // Arrays and delegates are handed over as they are, so a clone shares them with its
            // template; Unity's Instantiate gives a clone its own copy of each serialized array.
            if (v == null || v is string || v.GetType().IsValueType || v is Array || v is Delegate) return v;
            if (map.TryGetValue(v, out m)) return m;
            if (v is Object) return v;
            if (v is IList)
            {
                IList list = (IList)Activator.CreateInstance(v.GetType());
                foreach (object o in (IList)v) list.Add(CopyValue(o, map));
                return list;
            }
            if (v.GetType().Assembly != typeof(Engine).Assembly) return v;
            object copy = Activator.CreateInstance(v.GetType(), true);
            CopyFields(v, copy, v.GetType(), map);
            return copy;
        }

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator e;
            float fWake;

            /// <summary>
            /// Waits only on WaitForSeconds and WWW; any other yielded value, a Coroutine included,
            /// resumes on the next Step, whereas Unity holds a routine until a Coroutine it yields
            /// has finished.
            /// </summary>
            public bool Advance()
            {
                object cur = e.Current;
                if (cur is WaitForSeconds && Time.time < fWake) return true;
                if (cur is WWW && !((WWW)cur).isDone) return true;
                if (!e.MoveNext()) return false;
                if (e.Current is WaitForSeconds) fWake = Time.time + ((WaitForSeconds)e.Current).fSeconds;
                return true;
            }
        }
    }
}
