// The six mini-game scenes, built as their scene files would hold them.
using System.Collections.Generic;
using System.Linq;
using ALDAREX;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>どのゲームにもあるもの: 本、クリック待ち、メッセージ、タイマ、時間切れ、宝玉。操作するUIの置き場(本の下)を返す</summary>
        static GameObject Game<T>(string clearKey, out T main) where T : MonoBehaviour
        {
            // Common() supplies the canvas that Play, Book, the messages, Timer, TimeUp and
            // ClickWait are parented to, while the main component sits on a separate object named
            // Game.
            var canvas = Common();
            main = New("Game").AddComponent<T>();
            // Play is created before ClickWait, so in Host.Hit's hierarchy order anything under
            // Play lies beneath the full-size ClickWait image, which wins a hit at the same point
            // while it is active and a raycast target.
            var play = New("Play", canvas);
            var book = New("Book", canvas, 0, 0, 7.5f, 10).AddComponent<SkeletonGraphic>();
            book.skeletonDataAsset = Data().AddAnimation("Mbook_GameOk1", 1.5f).AddAnimation("Mbook_GameOk2", 1.5f)
                .AddAnimation("Mbook_GameWin", 2f).AddAnimation("Mbook_GameOver", 2f);
            // The array keeps the name order, so index 0 is Ready, 1 is Win, 2 is Lose and 3 is
            // Next.
            var messages = new[] { "Ready", "Win", "Lose", "Next" }.Select(n => (RectTransform)New(n, canvas, 0, 1, 4, 1).transform).ToArray();
            // The time limit comes from the Action state: when its length of 30 runs out, its
            // onEnd calls the method named OnTimeUp on the main component. Stop is the timer's
            // other state.
            var timer = New("Timer", canvas, 3, 4.5f, 1, 0.5f).AddComponent<Animator>();
            timer.states.Add(new Animator.State { name = "Stop" });
            var action = new Animator.State { name = "Action", length = 30 };
            action.onEnd.AddListener(Method(main, "OnTimeUp"));
            timer.states.Add(action);
            var timeUp = New("TimeUp", canvas, 0, 0, 4, 1);
            var click = Image("ClickWait", canvas, 0, 0, 7.5f, 10).AddComponent<ButtonEvent>();
            // Set fills the main component's fields by name and returns the component, so the
            // calls chain; the single timer is handed over as a one-element array.
            main.Set("_bookAnime", book).Set("_clickWait", click).Set("_messageObjects", messages).Set("_timerAnimator", new[] { timer })
                .Set("_timeUpObject", timeUp).Set("_clearKey", clearKey).Set("_soundBGM", 101);
            // Only these three games get a jewel prefab and an anchor for the jewels, and each of
            // them also sets _hougyokuCount later (5, 6 and 4).
            if (main is ThunderBallMain || main is SniperMain || main is CaptureMain)
            {
                var jewel = New("Jewel");
                jewel.AddComponent<SpriteRenderer>();
                // The Jewels anchor is created with no parent at (-1.5, 4.5), outside the canvas.
                main.Set("_hougyokuPrefab", Engine.Prefab(jewel)).Set("_hougyokuPosition", New("Jewels", null, -1.5f, 4.5f).transform);
            }
            return play;
        }

        /// <summary>雷球のプレハブ</summary>
        static GameObject Ball(bool pause, float speed)
        {
            // Both shot kinds use this prefab: ThunderBall's Ashley gets it unpaused at speed 1,
            // and the launcher gets it paused at speed 0.
            var ball = New("ThunderBall");
            ball.tag = "Shot";
            ball.AddComponent<SpriteRenderer>();
            ball.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.6f);
            ball.AddComponent<ThunderBallController>().Set("_pause", pause).Set("_speed", speed);
            return Engine.Prefab(ball);
        }

        /// <summary>アシュリー(スプライトのアニメーション名、当たり判定)</summary>
        static AshleyController Ashley(float y, MonoBehaviour main, bool collider)
        {
            var go = New("Ashley", null, 0, y);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<Animator>();
            // The five names go to the controller in this order: stop, shot, win, lose, hit.
            var ashley = go.AddComponent<AshleyController>()
                .Set("_animeNames", new List<string> { "ashley_stop", "ashley_shot", "ashley_win", "ashley_lose", "ashley_hit" });
            // Only with a collider does Ashley get a 1.5-unit box and a hit event bound to the
            // main component's OnAttack. ThunderBall passes false, so no OnAttack is wired there,
            // while Sniper and Capture pass true.
            if (collider)
            {
                go.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 1.5f);
                var hit = new UnityEvent();
                hit.AddListener(Method(main, "OnAttack"));
                ashley.Set("_events", hit);
            }
            return ashley;
        }

        static void Wall(string name, string tag, float x, float y, float w, float h)
        {
            // A wall is only a tagged box collider of size w by h, with nothing to draw.
            var go = New(name, null, x, y);
            go.tag = tag;
            go.AddComponent<BoxCollider2D>().size = new Vector2(w, h);
        }

        /// <summary>発射台</summary>
        static RotateTriangle Launcher(SniperMain main)
        {
            var go = New("Launcher", null, 0, -4);
            go.AddComponent<SpriteRenderer>();
            // The launcher's own transform is the shot parent, and main may be null, as Capture
            // passes.
            return go.AddComponent<RotateTriangle>().Set("_ballPrefab", Ball(true, 0)).Set("_shorParent", go.transform).Set("_main", main);
        }

        static void ThunderBall()
        {
            Game("Flag1", out ThunderBallMain main);
            // Ashley stands at y 3 without a collider, gets the moving ball prefab and a shot
            // delay of 1.5, and the 20-wide WallBottom lies at y -6.
            var ashley = Ashley(3, main, false).Set("_shotPrefab", Ball(false, 1)).Set("_shotDelay", 1.5f);
            Wall("WallBottom", "Wall", 0, -6, 20, 1);
            main.Set("_ashley", ashley).Set("_hougyokuCount", 5).Set("_soundCut", 2);
        }

        static void Sniper()
        {
            Game("Flag2", out SniperMain main);
            var ashley = Ashley(3, main, true);
            Wall("WallTop", "Wall", 0, 6, 20, 1);
            // The two Direction strips are 0.2 wide and 12 tall, at x 2.5 and x -2.5, and WallTop
            // sits at y 6.
            Wall("DirectionLeft", "Direction", 2.5f, 0, 0.2f, 12);
            Wall("DirectionRight", "Direction", -2.5f, 0, 0.2f, 12);
            main.Set("_ashley", ashley).Set("_controller", Launcher(main)).Set("_hougyokuCount", 6).Set("_soundShot", new[] { 4, 5 });
        }

        static void PeelOff()
        {
            var canvas = Game("Flag3", out PeelOffMain main);
            // The picture is a skeleton in the world, not under the canvas; only the scratch area
            // and gauge go under Play.
            var picture = New("Picture", null, 0, 0).AddComponent<SkeletonAnimation>();
            picture.skeletonDataAsset = Data().AddAnimation("book_play", 1f).AddAnimation("book_win", 1f).AddAnimation("book_lose", 1f)
                .AddSlots("peel", "under1", "under2", "auto", "guide");
            var scratch = Image("PeelArea", canvas, 0, 0, 5, 6).AddComponent<ButtonEvent>();
            var gauge = New("Gauge", canvas, -3, 0).AddComponent<GaugeBar>();
            // Each PeelData names one of the slots added above with its animation list. The peel
            // slot gets peel_0 to peel_5, and the auto list's fourth entry is an empty string.
            main.Set("_scratch", scratch).Set("_anime", picture).Set("_gauge", gauge).Set("_guideSlots", new List<string> { "guide" })
                .Set("_animeNames", new List<string> { "book_play", "book_win", "book_lose" }).Set("_levelUpCount", 2)
                .Set("_peelRange", new[] { (0, 2), (1, 3), (2, 4), (3, 5) }.Select(r => new PeelOffMain.PeelRange { min = r.Item1, max = r.Item2 }).ToList())
                .Set("_peelDatas", new List<PeelOffMain.PeelData>
                {
                    new PeelOffMain.PeelData { slotName = "peel", animations = Enumerable.Range(0, 6).Select(i => $"peel_{i}").ToList() },
                    new PeelOffMain.PeelData { slotName = "under1", animations = new List<string> { "under1_a", "under1_b" } },
                    new PeelOffMain.PeelData { slotName = "under2", animations = new List<string> { "under2_a", "under2_b" } },
                    new PeelOffMain.PeelData { slotName = "auto", animations = new List<string> { "auto_1", "auto_2", "auto_3", "" } },
                });
        }

        static void TearOff()
        {
            var canvas = Game("Flag4", out TearOffMain main);
            var picture = New("Picture", null, 0, 0).AddComponent<SkeletonAnimation>();
            // names keeps five empty entries at positions 5 to 9, so tear_0 to tear_3 sit at
            // positions 10 to 13. Only the non-empty names become animations, while the full list,
            // blanks included, goes to _animeNames.
            var names = new List<string> { "tear_idle", "tear_win", "tear_lose", "tear_loop1", "tear_loop2", "", "", "", "", "", "tear_0", "tear_1", "tear_2", "tear_3" };
            var data = Data().AddSlots("mask1", "mask2", "mask3", "option");
            foreach (var n in names.Where(n => n != "")) data.AddAnimation(n, 1f);
            picture.skeletonDataAsset = data;
            var scratch = Image("TearArea", canvas, 0, 0, 5, 6).AddComponent<ButtonEvent>();
            // _animeClear holds positions in names: 1, 0 and 2 are tear_win, tear_idle and
            // tear_lose. Each _optionSlotInfo entry is colon-separated with the option slot third,
            // and the + entries carry a fourth field that the - entries lack.
            main.Set("_scratch", scratch).Set("_anime", picture).Set("_animeNames", names).Set("_animeClear", new List<int> { 1, 0, 2 })
                .Set("_maskNames", new List<string> { "mask1", "mask2", "mask3" }).Set("_dragDistance", 100f).Set("_soundBreak", 6)
                .Set("_optionSlotInfo", new List<string> { "0:+:option:option_a", "1:-:option", "2:+:option:option_b", "3:-:option" });
        }

        static void Bashosen()
        {
            var canvas = Game("Flag5", out BashosenMain main);
            var picture = New("Picture", null, 0, 0).AddComponent<SkeletonAnimation>();
            // _animeClear below picks positions 6, 7 and 8 of this list, which are b_win1, b_win2
            // and b_lose.
            var names = new List<string> { "b_lv0", "b_lv1", "b_lv2", "b_lv3", "b_lv4", "b_lv5", "b_win1", "b_win2", "b_lose" };
            var data = Data().AddSlots("hat");
            foreach (var n in names) data.AddAnimation(n, 1f);
            picture.skeletonDataAsset = data;
            var area = Image("ScratchArea", canvas, 0, -1, 6, 6);
            var effect = Image("ScratchEffect", area, 0, 0, 6, 6);
            // The effect is a child of the area, so it comes later in hierarchy order and Host.Hit
            // would pick it over the area. Turning off its raycastTarget keeps hits on the area,
            // where ScratchMouse listens.
            effect.GetComponent<Image>().raycastTarget = false;
            // ScratchMouse's show property toggles this effect object.
            var scratch = area.AddComponent<ScratchMouse>().Set("_view", effect);
            var gauge = New("Gauge", canvas, -3.3f, 0, 0.3f, 4);
            var mask = New("GaugeMask", gauge, 0, 0, 0.3f, 4);
            // The mask is a child of the gauge with the same 0.3 by 4 size, and the GaugeBar
            // receives its RectTransform.
            main.Set("_scratch", scratch).Set("_gauge", gauge.AddComponent<GaugeBar>().Set("_mask", (RectTransform)mask.transform))
                .Set("_anime", picture).Set("_animeNames", names).Set("_animeClear", new List<int> { 6, 7, 8 })
                .Set("_optionSlotInfo", new List<string> { "0:+:hat:hat_a", "1:+:hat:hat_b", "2:-:hat" });
        }

        static void Capture()
        {
            Game("Flag6", out CaptureMain main);
            // Ashley stands at the centre with a collider, limited by a 2 by 2 move area and a
            // control distance of 1.
            var ashley = Ashley(0, main, true).Set("_moveArea", new Vector2(2, 2)).Set("_maxControlDistance", 1f);
            // Layer 8 is the bit the ivies' _targetMask selects.
            ashley.gameObject.layer = 8;
            Wall("WallTop", "Wall", 0, 6, 20, 1);
            var ivies = Enumerable.Range(1, 4).Select(i =>
            {
                // The four ivies stand at x = -3 + (i - 1) * 2, that is -3, -1, 1 and 3. Each root
                // sits at y -6, two units below its ivy at y -4, and the stem sprite is a child of
                // the ivy.
                var root = New($"IvyRoot{i}", null, -3 + (i - 1) * 2, -6);
                var ivy = New($"Ivy{i}", null, -3 + (i - 1) * 2, -4);
                ivy.AddComponent<SpriteRenderer>();
                var stem = New($"IvyStem{i}", ivy);
                stem.AddComponent<SpriteRenderer>();
                // 1 << 8 is 256, the mask bit for layer 8, which is set on Ashley.
                return ivy.AddComponent<IvyMove>().Set("_parentIvy", root.transform).Set("_spriteIvy", stem.transform)
                    .Set("_targetMask", (LayerMask)(1 << 8)).Set("_startDragSoundId", 14);
            }).ToArray();
            // Capture's launcher gets no main component.
            main.Set("_ashley", ashley).Set("_ivy", ivies).Set("_controller", Launcher(null)).Set("_hougyokuCount", 4).Set("_soundCatch", 2);
        }
    }
}
