// The host's part of the engine: typed input as the EventSystem would deliver it, frames, and what a player sees.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    public static class Host
    {
        /// <summary>
        /// Numbers in commands are parsed with the invariant culture, so 0.5 means one half
        /// whatever the machine's locale.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>エンジンを初期化してシーンを読み込む</summary>
        public static void Start(string scene)
        {
            Engine.Reset();
            Scenes.Register();
            Engine.LoadScene(scene);
        }

        /// <summary>コマンドを1行実行する</summary>
        public static void Do(string line)
        {
            // Words are split on spaces with empties dropped, so repeated spaces are harmless. A
            // blank line or one starting with # returns before RunStarts.
            var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0 || a[0].StartsWith("#")) return;
            Engine.RunStarts();
            try
            {
                switch (a[0])
                {
                    case "wait": Engine.Run(float.Parse(a[1], Inv)); break;
                    case "click": Click(Hit(a[1])); break;
                    case "enter": ExecuteEvents.ExecuteHierarchy(Hit(a[1]), Pointer(Hit(a[1])), ExecuteEvents.pointerEnterHandler); break;
                    case "exit": ExecuteEvents.ExecuteHierarchy(Hit(a[1]), Pointer(Hit(a[1])), ExecuteEvents.pointerExitHandler); break;
                    // drag takes an object, a step count and then screen coordinates in x y pairs;
                    // see Drag.
                    case "drag": Drag(Hit(a[1]), int.Parse(a[2]), a.Skip(3).Select(s => float.Parse(s, Inv)).ToArray()); break;
                    case "mouse": Input.mousePosition = new Vector3(float.Parse(a[1], Inv), float.Parse(a[2], Inv), 0); break;
                    case "press": Input.Press(); break;
                    case "call": Call(Find(a[1]), a[2], a.Skip(3).ToArray()); break;
                    case "show": Engine.Print(Show()); break;
                    default: Engine.Print($"unknown command: {a[0]}"); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                Engine.Print($"error: {e.Message}");
            }
        }

        /// <summary>名前(A/B は子)で、階層順で最初の有効なオブジェクト</summary>
        public static GameObject Find(string path)
        {
            // Only the first part is matched by name, at any depth. For "A/B/C", every active A is
            // tried in hierarchy order, and the first whose child path B/C is found and active
            // wins.
            var parts = path.Split('/');
            foreach (var go in Engine.Roots.SelectMany(Tree).Where(g => g.activeInHierarchy && g.name == parts[0]))
            {
                var t = parts.Length == 1 ? go.transform : go.transform.Find(string.Join("/", parts.Skip(1)));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            throw new ArgumentException($"no active object '{path}'");
        }

        /// <summary>名前のオブジェクトの位置で、一番上にある UI(raycastTarget)か、なければそのオブジェクト</summary>
        static GameObject Hit(string path)
        {
            var go = Find(path);
            var p = ScreenOf(go);
            // unit is pixels per world unit for an orthographic camera: a 1000-pixel-high screen
            // with size 5 gives 100.
            var unit = Screen.height / (2 * Camera.main.orthographicSize);
            // Tree lists parents before children and earlier siblings before later ones, so the
            // last match is the one drawn on top. A graphic's box is centred on its screen
            // position: sizeDelta 7.5 by 10 at scale 1 and 100 px per unit hits within 375 and 500
            // pixels. With no match, the named object itself is returned.
            return Engine.Roots.SelectMany(Tree).LastOrDefault(g =>
                g.activeInHierarchy && g.transform is RectTransform r && g.GetComponent<Graphic>() is Graphic i && i.isActiveAndEnabled && i.raycastTarget
                && Math.Abs(ScreenOf(g).x - p.x) <= r.sizeDelta.x * r.lossyScale.x * unit / 2
                && Math.Abs(ScreenOf(g).y - p.y) <= r.sizeDelta.y * r.lossyScale.y * unit / 2) ?? go;
        }

        static IEnumerable<GameObject> Tree(GameObject go) =>
            new[] { go }.Concat(Enumerable.Range(0, go.transform.childCount).SelectMany(i => Tree(go.transform.GetChild(i).gameObject)));

        /// <summary>
        /// Without a main camera every object reports (0, 0).
        /// </summary>
        static Vector2 ScreenOf(GameObject go) => Camera.main != null ? (Vector2)Camera.main.WorldToScreenPoint(go.transform.position) : Vector2.zero;

        static PointerEventData Pointer(GameObject go) => new PointerEventData { position = ScreenOf(go) };

        static void Click(GameObject go)
        {
            // The click follows the EventSystem order of down, up and click, and the mouse
            // position is set first for code that reads Input.mousePosition. Up goes to the object
            // that handled down, or to the target when none did.
            var e = Pointer(go);
            Input.mousePosition = e.position;
            var pressed = ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerDownHandler) ?? go;
            var click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            ExecuteEvents.Execute(pressed, e, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(click, e, ExecuteEvents.pointerClickHandler);
        }

        static void Drag(GameObject go, int steps, float[] p)
        {
            // The drag starts at the first pair in p, not at the object, which only chooses the
            // handlers.
            var e = new PointerEventData { position = new Vector2(p[0], p[1]) };
            Input.mousePosition = e.position;
            var pressed = ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerDownHandler) ?? go;
            // A component with only IBeginDragHandler still receives begin; the one handler found
            // serves begin, drag and end.
            var drag = ExecuteEvents.GetEventHandler<IDragHandler>(go) ?? ExecuteEvents.GetEventHandler<IBeginDragHandler>(go);
            ExecuteEvents.Execute(drag, e, ExecuteEvents.beginDragHandler);
            // A frame passes after begin and after each move, so per-frame readers such as
            // ScratchMouse's Update see the motion frame by frame.
            Engine.Step();
            // Each further pair is reached in steps equal moves: "drag X 2 0 0 10 0" sends drag
            // events at (5, 0) and (10, 0). A single pair or a step count of 0 gives only begin
            // and end, and an odd trailing number is ignored.
            for (var i = 2; i + 1 < p.Length; i += 2)
                for (var s = 1; s <= steps; s++)
                {
                    var t = (float)s / steps;
                    e.position = new Vector2(p[i - 2] + (p[i] - p[i - 2]) * t, p[i - 1] + (p[i + 1] - p[i - 1]) * t);
                    Input.mousePosition = e.position;
                    ExecuteEvents.Execute(drag, e, ExecuteEvents.dragHandler);
                    Engine.Step();
                }
            ExecuteEvents.Execute(pressed, e, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(drag, e, ExecuteEvents.endDragHandler);
        }

        /// <summary>UIボタンのイベントのように公開メソッドを呼ぶ</summary>
        static void Call(GameObject go, string method, string[] args)
        {
            foreach (var c in go.GetComponents<MonoBehaviour>())
            {
                // The first component with a public method of that name and argument count is
                // used. Each text argument is converted to its parameter type with the invariant
                // culture, and a non-void result is printed.
                var m = c.GetType().GetMethods().FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
                if (m == null) continue;
                var values = m.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, Inv)).ToArray();
                var r = m.Invoke(c, values);
                if (m.ReturnType != typeof(void)) Engine.Print($"{method} = {r}");
                return;
            }
            throw new ArgumentException($"no method {method} on {go.name}");
        }

        /// <summary>プレイヤーに見えているもの</summary>
        public static string Show()
        {
            var sb = new StringBuilder();
            foreach (var root in Engine.Roots) ShowTree(root, 0, sb);
            if (Cursor.current != null) sb.AppendLine($"cursor: {Cursor.current.name}");
            return sb.ToString().TrimEnd();
        }

        static void ShowTree(GameObject go, int depth, StringBuilder sb)
        {
            // An inactive object hides its whole subtree.
            if (!go.activeInHierarchy) return;
            var p = go.transform.position;
            var s = ScreenOf(go);
            sb.Append(' ', depth * 2).Append($"{go.name} at {p.x.ToString("0.00", Inv)},{p.y.ToString("0.00", Inv)} screen {s.x.ToString("0", Inv)},{s.y.ToString("0", Inv)}");
            foreach (var c in go.GetComponents<Component>()) sb.Append(Describe(c));
            sb.AppendLine();
            for (var i = 0; i < go.transform.childCount; i++) ShowTree(go.transform.GetChild(i).gameObject, depth + 1, sb);
        }

        static string Describe(Component c)
        {
            // A component adds text only where it differs from a default: a non-white colour, a
            // non-zero size, or a current animator state, with "stopped" marking a disabled
            // animator.
            switch (c)
            {
                case SpriteRenderer r when r.color != Color.white: return $" color {r.color}";
                case Graphic g when g.color != Color.white: return $" color {g.color}";
                case RectTransform r when r.sizeDelta.x != 0 || r.sizeDelta.y != 0: return $" size {r.sizeDelta}";
                case Animator a when a.currentState != null: return $" animator {a.currentState} {a.stateTime.ToString("0.0", Inv)}s{(a.enabled ? "" : " stopped")}";
                case SkeletonAnimation k: return Skeleton(k.AnimationState, k.Skeleton);
                case SkeletonGraphic k: return (k.color != Color.white ? $" color {k.color}" : "") + Skeleton(k.AnimationState, k.Skeleton);
                default: return "";
            }
        }

        static string Skeleton(Spine.AnimationState state, Spine.Skeleton skeleton)
        {
            var sb = new StringBuilder();
            // Empty tracks are skipped, and each slot adds its attachment and any non-white
            // colour.
            foreach (var t in state.Tracks.Where(t => t != null))
                sb.Append($" playing {t.Animation.Name}{(t.Loop ? " (loop)" : "")}");
            foreach (var slot in skeleton.Slots)
            {
                if (slot.Attachment != null) sb.Append($" {slot.Data.Name}={slot.Attachment.Name}");
                if (slot.GetColor() != Color.white) sb.Append($" {slot.Data.Name} color {slot.GetColor()}");
            }
            return sb.ToString();
        }
    }
}
