// Stand-in for the Unity engine's player loop (UnityEngine): scene, object life cycle, frames, Instantiate, scene loading.
// Engine is the host's side: the example registers scene builders, loads a scene and runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>1フレームの時間(秒)</summary>
        public const float FrameTime = 1f / 60f;
        /// <summary>エンジンの出力先(音、シーン遷移、ログ)</summary>
        public static Action<string> Output = Console.WriteLine;

        static readonly List<GameObject> _roots = new List<GameObject>();
        static readonly List<Object> _pendingDestroy = new List<Object>();
        static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        static int _loading;
        static string _nextScene;

        public static IReadOnlyList<GameObject> Roots => _roots;
        public static string SceneName { get; private set; }

        public static void Print(string line) => Output?.Invoke(line);

        /// <summary>全て破棄して初期状態に戻す</summary>
        public static void Reset()
        {
            foreach (var go in _roots.ToArray()) DestroyNow(go);
            _roots.Clear();
            _pendingDestroy.Clear();
            _nextScene = null;
            _loading = 0;
            DG.Tweening.DOTween.Clear();
            Physics2D.contacts.Clear();
            Time.deltaTime = FrameTime;
            Time.time = 0;
            Time.frameCount = 0;
            Input.mousePosition = Vector3.zero;
            Input.press = Input.down = false;
            Random.InitState(0);
            Cursor.current = null;
            Screen.SetResolution(1024, 768, false);
        }

        public static void RegisterScene(string name, Action build) => _scenes[name] = build;

        /// <summary>シーンを読み込む(DontDestroyOnLoad 以外は破棄)</summary>
        public static void LoadScene(string name)
        {
            if (!_scenes.TryGetValue(name, out var build))
            {
                Print($"[error] Scene '{name}' couldn't be loaded");
                return;
            }
            foreach (var go in _roots.ToArray())
                if (!go.dontDestroy) DestroyNow(go);
            Physics2D.contacts.Clear();
            SceneName = name;
            Print($"[scene] {name}");
            var before = _roots.ToList();
            _loading++;
            try { build(); }
            finally { _loading--; }
            foreach (var go in _roots.Except(before).ToArray()) Refresh(go);
        }

        internal static void RequestScene(string name) => _nextScene = name;

        /// <summary>シーン外のプレハブにする(Awake/Start/Update なし)</summary>
        public static GameObject Prefab(GameObject go)
        {
            go.isPrefab = true;
            if (go.transform.parent != null) go.transform.SetParent(null, false);
            _roots.Remove(go);
            return go;
        }

        public static void Run(float seconds)
        {
            for (var t = 0f; t < seconds - 1e-4f; t += FrameTime) Step();
        }

        /// <summary>1フレーム進める</summary>
        public static void Step()
        {
            // Every frame lasts exactly 1/60 second, unlike Unity, where deltaTime is the measured
            // frame time.
            Time.deltaTime = FrameTime;
            Time.time += FrameTime;
            Time.frameCount++;
            Input.down = Input.press;
            Input.press = false;
            // Physics steps once per frame, before any Start; Unity calls Start first and runs
            // physics on a fixed timestep that may step zero or several times per frame.
            Physics2D.Simulate();
            RunStarts();
            foreach (var b in Live().Where(b => b.started).ToArray())
                if (b.isActiveAndEnabled) Call(b, "Update");
            DG.Tweening.DOTween.Tick(Time.deltaTime);
            Input.down = false;
            foreach (var o in _pendingDestroy.ToArray()) DestroyNow(o);
            _pendingDestroy.Clear();
            if (_nextScene != null)
            {
                var n = _nextScene;
                _nextScene = null;
                LoadScene(n);
            }
        }

        /// <summary>まだの Start を呼ぶ(フレームの初め、入力の前)</summary>
        public static void RunStarts()
        {
            foreach (var b in Live().Where(b => !b.started && b.isActiveAndEnabled).ToArray())
            {
                if (!b.isActiveAndEnabled || b.started) continue;
                b.started = true;
                Call(b, "Start");
            }
        }

        static IEnumerable<Behaviour> Live() => All().OfType<Behaviour>();

        /// <summary>シーンの順に全オブジェクト(有効なもののみ)</summary>
        internal static IEnumerable<Object> All()
        {
            foreach (var go in _roots.ToArray().SelectMany(Tree))
            {
                if (!go.activeInHierarchy) continue;
                yield return go;
                foreach (var c in go.components.ToArray())
                    if (!c.destroyed && (!(c is Behaviour b) || b.enabled)) yield return c;
            }
        }

        internal static IEnumerable<GameObject> Tree(GameObject go)
        {
            yield return go;
            foreach (var t in go.transform.children.ToArray())
                foreach (var g in Tree(t.gameObject)) yield return g;
        }

        internal static void Register(GameObject go) => _roots.Add(go);
        internal static void Root(GameObject go) { if (!go.isPrefab && !_roots.Contains(go)) _roots.Add(go); }
        internal static void Unroot(GameObject go) => _roots.Remove(go);

        /// <summary>Awake/OnEnable/OnDisable を状態に合わせて呼ぶ</summary>
        internal static void Refresh(GameObject root)
        {
            if (_loading > 0 || root.isPrefab) return;
            foreach (var go in Tree(root).ToArray())
            {
                foreach (var b in go.components.OfType<Behaviour>().ToArray())
                {
                    if (b.destroyed) continue;
                    if (go.activeInHierarchy)
                    {
                        if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
                        if (b.enabled && !b.enabledCalled && !b.destroyed) { b.enabledCalled = true; Call(b, "OnEnable"); }
                        else if (!b.enabled && b.enabledCalled) { b.enabledCalled = false; Call(b, "OnDisable"); }
                    }
                    else if (b.enabledCalled)
                    {
                        b.enabledCalled = false;
                        Call(b, "OnDisable");
                    }
                }
            }
        }

        /// <summary>名前でメソッドを呼ぶ(非公開も)。例外は Unity のようにログに出して続ける</summary>
        internal static void Call(Component target, string method, object arg = null)
        {
            var type = target.GetType();
            if (!_methods.TryGetValue((type, method), out var m))
            {
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == (arg == null ? 0 : 1));
                _methods[(type, method)] = m;
            }
            if (m == null) return;
            try { m.Invoke(target, arg == null ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Destroy(Object obj)
        {
            if (obj != null && !_pendingDestroy.Contains(obj)) _pendingDestroy.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var g in Tree(go).Reverse().ToArray())
                {
                    foreach (var c in g.components.ToArray()) DestroyNow(c);
                    g.destroyed = true;
                }
                if (go.transform._parent != null) go.transform._parent.children.Remove(go.transform);
                _roots.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b && b.enabledCalled) { b.enabledCalled = false; Call(b, "OnDisable"); }
                if (c is Behaviour b2 && b2.awoken) Call(b2, "OnDestroy");
                c.destroyed = true;
                if (!(c is Transform)) c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        /// <summary>階層とコンポーネントを複製し、複製内への参照を付け替える</summary>
        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            var copy = CloneTree(src, map, pairs);
            copy.name = src.name + "(Clone)";
            foreach (var (s, d) in pairs) CopyFields(s, d, map);
            copy.transform._parent = null;
            if (parent != null) { copy.transform._parent = parent; parent.children.Add(copy.transform); }
            else _roots.Add(copy);
            Refresh(copy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject((Transform)Activator.CreateInstance(src.transform.GetType(), true), src.name)
            { tag = src.tag, layer = src.layer };
            if (!src.activeSelf) go.SetActive(false);
            map[src] = go;
            map[src.transform] = go.transform;
            pairs.Add((src.transform, go.transform));
            foreach (var c in src.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var t in src.transform.children)
            {
                var child = CloneTree(t.gameObject, map, pairs);
                child.transform._parent = go.transform;
                go.transform.children.Add(child.transform);
            }
            return go;
        }

        static readonly object Skip = new object();

        static IEnumerable<FieldInfo> SerializedFields(Type type, Type stop)
        {
            for (var t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        yield return f;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(src.GetType(), src is Component ? typeof(Component) : null))
            {
                var v = CloneValue(f.GetValue(src), f.FieldType, map);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        static object CloneValue(object v, Type type, Dictionary<Object, Object> map)
        {
            if (typeof(Delegate).IsAssignableFrom(type) || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))) return Skip;
            // A null serializable class stays null in the copy, unlike Unity, which serializes
            // such a field as a fresh default instance.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var r) ? r : o;
            if (type.IsValueType || v is string) return v;
            if (v is Array a)
            {
                var et = type.GetElementType();
                var na = Array.CreateInstance(et, a.Length);
                for (var i = 0; i < a.Length; i++) { var e = CloneValue(a.GetValue(i), et, map); na.SetValue(e == Skip ? null : e, i); }
                return na;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = type.GetGenericArguments()[0];
                var nl = (IList)Activator.CreateInstance(type);
                foreach (var e in (IList)v) { var c = CloneValue(e, et, map); nl.Add(c == Skip ? null : c); }
                return nl;
            }
            if (v.GetType().IsDefined(typeof(SerializableAttribute), false))
            {
                // The value's own runtime type is used, so a subclass instance stays a subclass;
                // Unity's default serialization rebuilds it as the field's declared type.
                var t = v.GetType();
                var n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, n, map);
                return n;
            }
            return Skip;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; } = Engine.FrameTime;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Input
    {
        internal static bool press, down;
        /// <summary>ポインタの画面座標(ホストが設定する)</summary>
        public static Vector3 mousePosition { get; set; }
        /// <summary>
        /// Only the left button (0) can ever report a press; other buttons always give false,
        /// unlike Unity.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        /// <summary>次のフレームでボタンを押す(ホスト用)</summary>
        public static void Press() => press = true;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1024;
        public static int height { get; private set; } = 768;
        /// <summary>
        /// The fullscreen flag is ignored; only the stored size changes.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Application
    {
        /// <summary>保存先。環境変数 UNITY_PERSISTENT_DATA_PATH で変えられる</summary>
        public static string persistentDataPath =>
            Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") is string p && p.Length > 0 ? p
            : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "ALDAREX");
    }

    public static class Debug
    {
        /// <summary>
        /// Messages only go to Engine.Output with a bracketed prefix; Unity's log also records a
        /// stack trace.
        /// </summary>
        public static void Log(object message) => Engine.Print($"[log] {message}");
        public static void LogWarning(object message) => Engine.Print($"[warning] {message}");
        public static void LogError(object message) => Engine.Print($"[error] {message}");
        public static void LogException(Exception e) => Engine.Print($"[exception] {e}");
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>フレームの終わりにシーンを切り替える</summary>
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);
    }
}
