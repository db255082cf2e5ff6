// Stand-in for Unity's engine components (UnityEngine): Camera, renderers, materials, sprites, audio, Animator, Resources, Cursor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        /// <summary>MainCamera タグの最初のカメラ</summary>
        public static Camera main => Engine.All().OfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        /// <summary>
        /// Only an orthographic mapping centred on the camera position, ignoring rotation and
        /// perspective, unlike Unity's full projection.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var u = 2 * orthographicSize / Screen.height;
            var c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * u, c.y + (p.y - Screen.height / 2f) * u, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var u = 2 * orthographicSize / Screen.height;
            var c = transform.position;
            return new Vector3((p.x - c.x) / u + Screen.width / 2f, (p.y - c.y) / u + Screen.height / 2f, p.z - c.z);
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Material(string name) { this.name = name; }
    }

    public class Sprite : Object
    {
    }

    public class Texture2D : Object
    {
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class AudioClip : Object
    {
        public float length;
    }

    /// <summary>再生すると1行出力する(スピーカー)</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;
        [NonSerialized] private bool _playing;
        [NonSerialized] private float _startTime;

        public bool isPlaying => _playing && clip != null && (loop || Time.time - _startTime < clip.length);

        public void Play()
        {
            if (clip == null) return;
            _playing = true;
            _startTime = Time.time;
            Engine.Print($"[sound] play {clip.name} volume {volume:0.00}{(loop ? " loop" : "")}");
        }

        public void Stop()
        {
            if (isPlaying) Engine.Print($"[sound] stop {clip.name}");
            _playing = false;
        }
    }

    /// <summary>
    /// ステートを名前で再生する。シーンがステートの長さと終了イベント(クリップのアニメーションイベントの代わり)を与える。
    /// </summary>
    public class Animator : Behaviour
    {
        [Serializable]
        public class State
        {
            public string name;
            public float length;
            public UnityEvent onEnd = new UnityEvent();
        }

        public List<State> states = new List<State>();
        public float speed = 1f;
        [NonSerialized] private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        [NonSerialized] private State _current;
        [NonSerialized] private float _time;

        public string currentState => _current?.name;
        public float stateTime => _time;

        /// <summary>
        /// The value is only stored and no transition reads it, unlike Unity, where parameters
        /// drive the controller's transitions.
        /// </summary>
        public void SetBool(string name, bool value) => _bools[name] = value;

        public void Play(string stateName)
        {
            _current = states.FirstOrDefault(s => s.name == stateName) ?? new State { name = stateName };
            _time = 0;
        }

        private void Update()
        {
            if (_current == null || _current.length <= 0 || _time >= _current.length) return;
            _time += Time.deltaTime * speed;
            if (_time >= _current.length) _current.onEnd.Invoke();
        }
    }

    public class AsyncOperation
    {
    }

    /// <summary>実行フォルダの Resources 下のファイルをアセットとして読む</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            if (_cache.TryGetValue(path, out var o)) return o;
            var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            var dir = Path.GetDirectoryName(full);
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(full) + ".*").FirstOrDefault() : null;
            if (file == null) return null;
            var ext = Path.GetExtension(file).ToLowerInvariant();
            // Audio files yield an AudioClip whose length stays 0, so a non-looping clip stops
            // counting as playing at once; other files give a bare Object, not a loaded asset.
            o = ext == ".wav" || ext == ".ogg" || ext == ".mp3" ? new AudioClip() : new Object();
            o.name = Path.GetFileNameWithoutExtension(file);
            return _cache[path] = o;
        }

        /// <summary>
        /// Nothing is unloaded and the cache is kept, unlike Unity.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        /// <summary>今のカーソル(null は既定)</summary>
        public static Texture2D current { get; internal set; }

        /// <summary>
        /// The hotspot and cursor mode are ignored.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            if (current == texture) return;
            current = texture;
            Engine.Print($"[cursor] {(texture == null ? "default" : texture.name)}");
        }
    }
}
