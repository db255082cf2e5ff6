/*
 * Regression tests for the example's game rules. Each test starts a scene through Host, drives it
 * with typed commands run by Do ("click", "wait", "drag", "call"), and then checks the scene
 * state. The inherited SceneTest helpers (Active, Get, Heard, Saved) read that state from the
 * found objects, the captured Log lines and the save file. Some tests send collider messages or
 * change component fields to test single branches that play cannot easily reach. Tests run one at
 * a time, and each gets its own save folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALDAREX;
using Baum2;
using Example;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The rules, branches and error paths the jobs rest on.</summary>
    public class RuleTests : SceneTest
    {
        /// <summary>
        /// Reads a non-public instance field by reflection and casts it to T. It throws if no field
        /// of that name exists, because GetField then returns null.
        /// </summary>
        static T Field<T>(object o, string name) =>
            (T)o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);

        /// <summary>A UI object added to the running Title scene.</summary>
        static GameObject AddUi(string name)
        {
            // The object is created without a parent and with a RectTransform, so click commands
            // can find it by name and callers can add ButtonEvent to it.
            var go = new GameObject(name, typeof(RectTransform));
            go.AddComponent<Image>();
            ((RectTransform)go.transform).sizeDelta = new Vector2(1, 1);
            go.transform.position = new Vector3(0, -1, 0);
            return go;
        }

        [Fact]
        public void ButtonEventClicksAndTimer()
        {
            Host.Start("Title");
            var b = AddUi("Button").AddComponent<ButtonEvent>();
            var got = new List<string>();
            // Registers ID 3. Only the first click adds "click3", because the next click happens
            // while isLock is true and the one after that comes after re-registering with ID 0 and
            // no callback.
            b.ClickEvent(3, id => got.Add($"click{id}"));
            Do("click Button");
            b.isLock = true;
            Do("click Button");
            b.isLock = false;
            b.ClickEvent(0);
            Do("click Button");
            // The 0.5 s timer expires during the 0.6 s wait, so the callback gets timeUp true. The
            // later click adds nothing more.
            b.ClickWithTimer(5, 0.5f, (id, timeUp) => got.Add($"timer{id}:{timeUp}"));
            Do("wait 0.6", "click Button");
            // Here the click comes before 0.5 s, so the result is "timer6:False". The following 1
            // s wait adds no time-up entry.
            b.ClickWithTimer(6, 0.5f, (id, timeUp) => got.Add($"timer{id}:{timeUp}"));
            Do("click Button", "wait 1");
            // A negative time and, below, a null callback both add nothing, which is why the
            // expected list ends at timer6.
            b.ClickWithTimer(7, -1f, (id, timeUp) => got.Add($"timer{id}:{timeUp}"));
            Do("wait 2");
            b.ClickWithTimer(7, 0.5f, null);
            Do("click Button", "wait 1");
            Assert.Equal(new[] { "click3", "timer5:True", "timer6:False" }, got);
        }

        [Fact]
        public void ButtonEventDragsAndSwipes()
        {
            Host.Start("Title");
            var b = AddUi("Area").AddComponent<ButtonEvent>();
            var got = new List<string>();
            b.DragBeginEvent(1, (id, p) => got.Add($"begin{p}"));
            b.DragEvent(1, (id, d) => got.Add($"drag{d}"));
            b.DragEndEvent(1, (id, p) => got.Add($"end{p}"));
            b.DragDistanceEvent(2, ButtonEvent.DragDirection.LeftRight, 100, (id, m) => got.Add($"swipe{id}{m}"));
            // The expected list shows this drag as two steps from (0,0) to (-120,0). The swipe
            // fires once the 100 LeftRight distance is passed, and it fires before the end
            // callback.
            Do("drag Area 2 0 0 -120 0");
            Assert.Equal(new[] { "begin(0.00, 0.00)", "drag(-60.00, 0.00)", "drag(-120.00, 0.00)", "swipe2(-120.00, 0.00)", "end(-120.00, 0.00)" }, got);
            got.Clear();
            b.DisableEvents();
            // After DisableEvents the earlier begin, drag and end listeners add nothing. Only this
            // new swipe listener reports.
            b.DragDistanceEvent(2, ButtonEvent.DragDirection.LeftRight, 100, (id, m) => got.Add($"swipe{m}"));
            Do("drag Area 5 0 0 0 300", "drag Area 5 0 0 250 0");
            // Both drags, the vertical 300 one included, are expected to give exactly (100, 0).
            Assert.Equal(new[] { "swipe(100.00, 0.00)", "swipe(100.00, 0.00)" }, got);
        }

        [Fact]
        public void SystemObjectStaysOneAcrossScenes()
        {
            Host.Start("Title");
            var config = ConfigManager.GetInstance();
            var sound = ELSoundManager.GetInstance();
            // Goes from Title to the Capture scene. The 2.5 s wait covers the switch, checked just
            // below.
            Do("click StartButton", "click 06CaptureButton", "wait 2.5");
            Assert.Equal("Capture", Engine.SceneName);
            Do("wait 0.1");
            Assert.Same(config, ConfigManager.GetInstance());
            Assert.Same(sound, ELSoundManager.GetInstance());
            Assert.Single(Engine.Roots, g => g.name == "System");
            // The instances fetched on Title must be the same objects after the scene change, with
            // exactly one "System" root.
            Assert.Equal(1, config.GetParam("ShowUI"));
        }

        [Fact]
        public void SoundSourcesCachesAndStops()
        {
            Host.Start("Omake");
            var sound = ELSoundManager.GetInstance();
            var system = sound.gameObject;
            // Counts the AudioSource components on the sound manager's object, so cache changes
            // show up as added or removed sources.
            int Sources() => system.GetComponents<AudioSource>().Length;
            var before = Sources();
            sound.PlaySoundEffect("se_click");
            sound.PlaySoundEffect("se_cut");
            // An unknown name writes no log line. That is why the last two lines are still the
            // click and cut plays.
            sound.PlaySoundEffect("no_such_sound");
            Assert.Equal(new[] { "[sound] play se_click volume 1.00", "[sound] play se_cut volume 1.00" }, Log.Skip(Log.Count - 2));
            // Three names give only two new sources.
            sound.AddTempCaches(new List<string> { "se_peel", "se_click", "missing" });
            Assert.Equal(before + 2, Sources());
            sound.ClearTempCaches();
            // The source count goes back to its old value only after a frame has run.
            Do("wait 0.1");
            Assert.Equal(before, Sources());
            sound.PlayBGMID(103);
            sound.PlayBGMID(101);
            // Stopping the BGM volume type logs a stop for both BGM names, bgm_menu and bgm_game.
            sound.Stop(ELSoundManager.VolumeType.BGM);
            Assert.Contains("[sound] stop bgm_menu", Log);
            Assert.Contains("[sound] stop bgm_game", Log);
            sound.PlaySoundEffectID(2);
            sound.PlaySoundEffect("se_peel");
            sound.PlaySoundEffectID(2);
            // The last play line shows that ID 2 resolves to se_cut, even after se_peel played in
            // between.
            Assert.StartsWith("[sound] play se_cut ", Log.Last());
            sound.PlayBGM("bgm_title");
            Assert.True(sound.IsPlay("bgm_title"));
            Assert.False(sound.IsPlay("se_ivy"));
            sound.Stop("bgm_title");
            Assert.False(sound.IsPlay("bgm_title"));
            // PlayMultiSoundID returns one of the given IDs, and returns 0 for an empty array.
            Assert.Contains(sound.PlayMultiSoundID(new[] { 1, 2 }), new[] { 1, 2 });
            Assert.Equal(0, sound.PlayMultiSoundID(new int[0]));
        }

        [Fact]
        public void OmakeUnlocksOnlyWhenAllItsFlagsAreSet()
        {
            Directory.CreateDirectory(Dir);
            // Seeds a save that already has Flag2 and Flag5 set.
            File.WriteAllText(Path.Combine(Dir, "savedata.txt"), "Initialized=1\nFlag2=1\nFlag5=1\n");
            Host.Start("Title");
            Do("click StartButton", "wait 0.1");
            // With these flags, 82 stays locked and Clear1 is hidden.
            Assert.True(Active("81_disable") && Active("82_disable") && Active("Lock82") && Active("Clear2") && Active("Clear5"));
            Assert.False(Active("Clear1"));
            Do("click 99BackButton", "wait 0.1");
            Assert.False(Active("Menu") || Active("Clear2"));
            // bgm_title is heard twice: once on the first entry to Title and once on returning to
            // it.
            Assert.Equal(2, Heard("bgm_title"));
            ConfigManager.GetInstance().SetSaveParam("Flag3", 1);
            Do("click StartButton", "wait 0.1");
            // Setting Flag3 on top of Flag2 and Flag5 removes the lock on 82 and writes
            // OpenOmake82=1 to the save.
            Assert.False(Active("82_disable") || Active("Lock82"));
            Assert.Contains("OpenOmake82=1", Saved());
            Do("click 82OmakeButton", "wait 0.1");
            Assert.Equal("Omake", Engine.SceneName);
            // Button 82 opens the second extra: Omake2Spine is active and Omake1 is not.
            Assert.True(Active("Omake2Spine"));
            Assert.False(Active("Omake1"));
        }

        [Fact]
        public void CacheFindsByNameAndPath()
        {
            Host.Start("Title");
            var root = new GameObject("Root");
            var a = new GameObject("A");
            a.transform.SetParent(root.transform);
            var b = new GameObject("B");
            b.transform.SetParent(root.transform);
            var ax = new GameObject("X");
            ax.transform.SetParent(a.transform);
            var bx = new GameObject("X");
            bx.transform.SetParent(b.transform);
            var cache = root.AddComponent<Cache>();
            // Two children named X sit under different parents, so lookups must resolve by path.
            cache.CreateCache(root.transform);
            Assert.Same(bx, cache.Get("B/X"));
            // An absolute path starts at the root's own name, and the expected match shows that
            // case is ignored.
            Assert.Same(ax, cache.Get("/root/a/x"));
            Assert.Same(ax, cache.Get("./A/X"));
            Assert.Same(root, cache.Get("."));
            // An unknown path gives null. A bare "X" still matches one of the two X objects.
            Assert.Null(cache.Get("C/X"));
            Assert.NotNull(cache.Get("X"));
        }

        [Fact]
        public void GaugeClampsToItsRange()
        {
            Host.Start("Title");
            var mask = new GameObject("Mask", typeof(RectTransform));
            ((RectTransform)mask.transform).sizeDelta = new Vector2(200, 10);
            var gauge = new GameObject("Gauge").AddComponent<GaugeBar>().Set("_mask", (RectTransform)mask.transform).Set("_direction", GaugeBar.GaugeDirection.Horizontal);
            // A frame runs before number is set.
            Do("wait 0.1");
            gauge.number = 150;
            // 150 is above the range, so the mask fills the full 200 width. Below the range, -5 is
            // clamped to 0.
            Assert.Equal(200f, ((RectTransform)mask.transform).sizeDelta.x);
            gauge.number = -5;
            Assert.Equal(0f, gauge.number);
            gauge.SetRange(50, 150, true);
            // SetRange(50, 150, true) moves the value to the new minimum, 50.
            Assert.Equal(50f, gauge.number);
            gauge.number = 100;
            // 100 is halfway through 50..150, so the width is 0.5 × 200 = 100, compared to 3
            // decimals.
            Assert.Equal(100f, ((RectTransform)mask.transform).sizeDelta.x, 3);
        }

        [Fact]
        public void PeelOffCountsOnlyFullPullsPerLevel()
        {
            Host.Start("PeelOff");
            // This first full pull comes before the 5 s wait, and the state is still peel_0.
            Do("drag PeelArea 5 360 600 360 300", "wait 5");
            Assert.Contains("peel=peel_0 under1=under1_a", Host.Show());
            // A 30-pixel pull is too short to count.
            Do("drag PeelArea 5 360 600 360 570");
            Assert.Contains("peel=peel_0 ", Host.Show());
            Do("drag PeelArea 5 360 600 360 300", "drag PeelArea 5 360 600 360 300");
            Assert.Contains("peel=peel_1 ", Host.Show());
            Do("drag PeelArea 5 360 600 360 300", "drag PeelArea 5 360 600 360 300");
            // Two full pulls advance one level. peel_2 also changes under1 to its b image while
            // under2 stays a.
            Assert.Contains("peel=peel_2 under1=under1_b under2=under2_a", Host.Show());
            Do("call Game OnResetGame");
            Assert.Contains("peel=peel_0 under1=under1_a under2=under2_a", Host.Show());
            // Resetting returns every layer to its first image and saves no clear flag.
            Assert.DoesNotContain("Flag3", Saved());
        }

        [Fact]
        public void TearOffSwipesNeedDistanceAndPause()
        {
            Host.Start("TearOff");
            // Two swipes that miss the needed distance or pause: an 80-pixel move and a vertical
            // move. Neither breaks anything.
            Do("wait 5", "drag TearArea 5 200 500 280 500", "drag TearArea 5 200 500 200 700");
            Assert.Equal(0, Heard("se_break"));
            // A 200-pixel swipe left and then a 160-pixel swipe right give exactly one break and
            // start tear_1.
            Do("drag TearArea 5 400 500 200 500", "drag TearArea 5 200 500 360 500");
            Assert.Equal(1, Heard("se_break"));
            Assert.Contains("playing tear_1", Host.Show());
            Do("call Game OnChangeOption");
            // The first option change hides the option and the second shows option_a.
            Assert.DoesNotContain("option=", Host.Show());
            Do("call Game OnChangeOption");
            Assert.Contains("option=option_a", Host.Show());
            // After 30 s the round is lost: mask1 becomes fully transparent, mask2 shows no color
            // line, and tear_lose plays.
            Do("wait 30");
            var show = Host.Show();
            Assert.Contains("mask1 color RGBA(0.00, 0.00, 0.00, 0.00)", show);
            Assert.DoesNotContain("mask2 color", show);
            Assert.Contains("playing tear_lose", show);
        }

        [Fact]
        public void BashosenAnimationFollowsRateUpAndDown()
        {
            Host.Start("Bashosen");
            Do("wait 0.1");
            Assert.Contains("playing b_lv0 (loop)", Host.Show());
            // Five back-and-forth 500-pixel scratches after the start delay.
            Do("wait 4.9", "drag ScratchArea 10 100 400 " + string.Join(" ", Enumerable.Repeat("600 400 100 400", 5)));
            var rate = Get<GaugeBar>("Gauge").number;
            Assert.InRange(rate, 30, 99);
            // The level is floor((rate + 10) / 20). For example, rate 45 gives floor(2.75), which
            // is b_lv2.
            Assert.Contains($"playing b_lv{Mathf.FloorToInt((rate + 10) / 20)} (loop)", Host.Show());
            // Tiny 10-pixel scratches followed by 3 s let the gauge fall back to 0, and the loop
            // returns to b_lv0.
            Do("drag ScratchArea 10 100 400 110 400 100 400 110 400 100 400", "wait 3");
            Assert.Equal(0f, Get<GaugeBar>("Gauge").number);
            Assert.Contains("playing b_lv0 (loop)", Host.Show());
            Do("call Game OnNextStage");
            Assert.Contains("hat=hat_b", Host.Show());
        }

        [Fact]
        public void OmakeStateMachineMovesOnButtons()
        {
            Host.Start("Omake");
            // The second touch pauses the spine (time scale 0) behind the Fade, and no Heart
            // shows.
            Do("wait 1.5", "click Omake1Touch", "wait 1.5", "click Omake1Touch", "wait 0.2");
            var spine = Get<SkeletonAnimation>("Omake1Spine");
            Assert.Equal(0f, spine.AnimationState.TimeScale);
            Assert.True(Active("Fade"));
            Assert.False(Active("Heart"));
            Do("wait 1");
            // Playback resumes one second later, and the Fade is gone after another second.
            Assert.Equal(1f, spine.AnimationState.TimeScale);
            Do("wait 1");
            Assert.False(Active("Fade"));
            Do("click Omake1Again", "wait 0.1");
            Assert.Contains("playing o1_touch", Host.Show());
            // Leaving needs about 1.2 s before Title is loaded.
            Do("click Omake1Back", "wait 1.2");
            Assert.Equal("Title", Engine.SceneName);
        }

        [Fact]
        public void OmakeRunsWithoutFadeMaskOrWithUnsetControllers()
        {
            Host.Start("Omake");
            Host.Find("Omake2").SetActive(false);
            // One controller is null and maskImage is null. The flow must still run through
            // without the fade.
            Get<OmakeMain>("Omake").Set("_controller", new List<OmakeController> { Get<OmakeController>("Omake1"), null }).Set("maskImage", null);
            Do("wait 1.5", "click Omake1Touch", "wait 1.5", "click Omake1Touch", "wait 0.2");
            // Without a mask the spine does not pause and goes straight to o1_react. Back reaches
            // Title within 0.1 s.
            Assert.Equal(1f, Get<SkeletonAnimation>("Omake1Spine").AnimationState.TimeScale);
            Assert.Contains("playing o1_react", Host.Show());
            Do("click Omake1Back", "wait 0.1");
            Assert.Equal("Title", Engine.SceneName);
        }

        [Fact]
        public void SpineEventControllerCallsBackEnabledEventsOnly()
        {
            Host.Start("Title");
            var go = new GameObject("Spine");
            var skeleton = go.AddComponent<SkeletonAnimation>();
            // Animation a lasts 1 s, with events hit at 0.2 and off at 0.4. Animation b lasts 0.5
            // s.
            skeleton.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>().AddAnimation("a", 1f, "hit", 0.2f, "off", 0.4f).AddAnimation("b", 0.5f);
            var spine = go.AddComponent<SpineEventController>().Set("_initDelay", 0f).Set("_onEnableAnimations", new List<string> { "a", "b" }).Set("_onEnableAnimationLoop", false)
                .Set("_eventData", new List<SpineEventData>
                {
                    new SpineEventData { Name = "hit", enable = true, AudioPath = "se_hit.wav" },
                    new SpineEventData { Name = "off", enable = false, AudioPath = "se_cut.wav" },
                });
            var events = new UnityEvent<SpineEventController, TrackEntry, float, SpineEventData>();
            var got = new List<string>();
            events.AddListener((c, t, time, d) => got.Add($"{t.Animation.Name}:{d.Name}@{time}"));
            var complete = new UnityEvent<SpineEventController, TrackEntry>();
            complete.AddListener((c, t) => got.Add($"done {t.Animation.Name}"));
            spine.SetEvent(events);
            spine.SetComplete(complete);
            Do("wait 2");
            // Only the enabled hit event reaches the callback. Completions follow for a, then b,
            // then a final "<empty>" entry.
            Assert.Equal(new[] { "a:hit@0.2", "done a", "done b", "done <empty>" }, got);
            Assert.Equal(1, Heard("se_hit"));
            // Only the enabled event's sound is played.
            Assert.Equal(0, Heard("se_cut"));
            Assert.Equal("se_hit", spine.Find("hit").AudioPath.Split('.')[0]);
            Assert.Null(spine.Find("none"));
        }

        [Fact]
        public void AshleyTurnsOnDirectionWalls()
        {
            Host.Start("Sniper");
            Do("wait 0.1");
            var ashley = Get<AshleyController>("Ashley");
            ashley.SetState(AshleyController.AshleyState.MoveHorizontal);
            ashley.SetSpeed(2, 0);
            ashley.isPause = false;
            // Returns the movement from one Step, multiplied by 60.
            Vector3 Move()
            {
                var p = ashley.transform.position;
                Engine.Step();
                return (ashley.transform.position - p) * 60;
            }
            void Hit(string wall)
            {
                var go = new GameObject(wall);
                go.tag = "Direction";
                // Sends the trigger message directly, with a Direction-tagged collider named after
                // the wall.
                ashley.gameObject.SendMessage("OnTriggerEnter2D", go.AddComponent<BoxCollider2D>());
            }
            Hit("WallUp");
            // WallUp adds an upward component, changing (2,0) to (2,2). WallReverse negates both
            // axes. WallHorz flips only x. Any other name leaves the velocity unchanged.
            Assert.Equal(new Vector3(2, 2, 0), Move());
            Hit("WallReverse");
            Assert.Equal(new Vector3(-2, -2, 0), Move());
            Hit("WallHorz");
            Assert.Equal(new Vector3(2, -2, 0), Move());
            Hit("WallOther");
            Assert.Equal(new Vector3(2, -2, 0), Move());
        }

        [Fact]
        public void BallsBounceOnDirectionWallsAndDieOnWalls()
        {
            Host.Start("Sniper");
            // Clicking the spawned ball plays no se_cut.
            Do("wait 5", "click ThunderBall(Clone)", "wait 0.1");
            Assert.Equal(0, Heard("se_cut"));
            var ball = Host.Find("ThunderBall(Clone)").GetComponent<ThunderBallController>();
            // Detached from its parent so that position changes measure only the ball's own
            // movement.
            ball.transform.SetParent(null, true);
            ball.isPause = false;
            ball.direction = new Vector2(3, 3);
            Vector3 Move()
            {
                var p = ball.transform.position;
                Engine.Step();
                return (ball.transform.position - p) * 60;
            }
            void Hit(string wall, string tag)
            {
                var go = new GameObject(wall);
                go.tag = tag;
                go.transform.position = new Vector3(10, 10, 0);
                ball.gameObject.SendMessage("OnTriggerEnter2D", go.AddComponent<BoxCollider2D>());
            }
            Hit("DirectionRight", "Direction");
            // DirectionRight keeps (3,3). DirectionLeft followed by DirectionDown turns it into
            // (-3,-3).
            Assert.Equal(new Vector3(3, 3, 0), Move());
            Hit("DirectionLeft", "Direction");
            Hit("DirectionDown", "Direction");
            Assert.Equal(new Vector3(-3, -3, 0), Move());
            Hit("WallTop", "Wall");
            Do("wait 0.1");
            // A Wall tag destroys the ball, and Unity's == null comparison is true for a destroyed
            // object.
            Assert.True(ball == null);
        }
    }
}
