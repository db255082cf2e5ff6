using System;
using System.IO;
using System.Linq;
using ALDAREX;
using Example;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    /// <summary>One test a job of ../shared/JOBS.md, through the example's scenes and input.</summary>
    public class JobTests : SceneTest
    {
        [Fact]
        public void TitleMenuOpensAndGameButtonLoadsItsScene()
        {
            Host.Start("Title");
            Do("wait 1");
            // Starting Title alone writes Initialized=1 to the save.
            Assert.Contains("Initialized=1", Saved());
            Assert.Equal(1, Heard("bgm_title"));
            Assert.Equal(1, Heard("voice_title"));
            Do("click StartButton", "wait 0.1");
            // With no save file, the omake 81 button shows as disabled and locked.
            Assert.True(Active("01ThunderBallButton") && Active("81_disable") && Active("Lock81"));
            Assert.False(Active("Clear1"));
            // Hovering plays se_over once. Clicking a locked omake button leaves the scene on
            // Title.
            Do("enter 02SniperButton", "click 81OmakeButton", "wait 0.1");
            Assert.Equal(1, Heard("se_over"));
            Assert.Equal("Title", Engine.SceneName);
            Do("click 02SniperButton", "wait 0.5");
            // The info screen shows within half a second; the game scene loads only after the
            // further wait.
            Assert.Contains("info_sniper", Host.Show());
            Do("wait 2");
            Assert.Equal("Sniper", Engine.SceneName);
        }

        [Fact]
        public void ThunderBallCutsBallsToWinAndLosesOnTimeUp()
        {
            LoseByTimeUp("ThunderBall", "Flag1");
            Host.Start("ThunderBall");
            Do("wait 5");
            // A ball is clicked only every 20 frames, and only while one exists.
            Until(() => Saved().Contains("Flag1=1"), 120, () => { if (Time.frameCount % 20 == 0 && Active("ThunderBall(Clone)")) Do("click ThunderBall(Clone)"); });
            // Nine cuts in all, written as three counts summed.
            Assert.Equal(2 + 3 + 4, Heard("se_cut"));
            Assert.True(Active("Win"));
            CloseBookToTitle();
        }

        [Fact]
        public void SniperHitsAshleyToWinAndLosesOnTimeUp()
        {
            LoseByTimeUp("Sniper", "Flag2");
            Host.Start("Sniper");
            // 360 is the horizontal middle of the 720-wide screen.
            Do("mouse 360 100", "wait 4.5");
            var last = 0f;
            Until(() => Saved().Contains("Flag2=1"), 150, () =>
            {
                var x = Host.Find("Ashley").transform.position.x;
                // Ashley's x is projected 55 frames ahead from its last step, and the shot fires
                // when that lands within 0.3 of x = 0. For example, x = -1.10 and last = -1.12
                // give -1.10 + 0.02 × 55 = 0.
                if (Mathf.Abs(x + (x - last) * 55) < 0.3f) Do("press");
                last = x;
            });
            Assert.Equal(2 + 3 + 4, Heard("se_hit"));
            CloseBookToTitle();
        }

        [Fact]
        public void PeelOffPulledFullyEveryLevelWins()
        {
            LoseByTimeUp("PeelOff", "Flag3");
            Host.Start("PeelOff");
            Do("wait 5");
            // Eight full pulls from y 600 to y 300.
            for (var i = 0; i < 8; i++) Do("drag PeelArea 5 360 600 360 300");
            Assert.Contains("Flag3=1", Saved());
            Assert.True(Active("Win"));
            Do("wait 0.3");
            Assert.Contains("auto=auto_2", Host.Show());
            CloseBookToTitle();
        }

        [Fact]
        public void TearOffSwipesToWin()
        {
            LoseByTimeUp("TearOff", "Flag4");
            Host.Start("TearOff");
            Do("wait 5");
            // Three rightward 160 px swipes, each followed by a 0.6 s wait before the next.
            for (var i = 0; i < 3; i++) Do("drag TearArea 5 200 500 360 500", "wait 0.6");
            Assert.Equal(3, Heard("se_break"));
            Assert.Contains("Flag4=1", Saved());
            CloseBookToTitle();
        }

        [Fact]
        public void BashosenRubbedHardWinsThreeStages()
        {
            LoseByTimeUp("Bashosen", "Flag5");
            Host.Start("Bashosen");
            // The drag starts at (100, 400), then alternates 30 times between x 600 and x 100.
            // Each 500 px stroke is split into 10 steps.
            var rub = "drag ScratchArea 10 100 400 " + string.Join(" ", Enumerable.Range(0, 30).Select(i => i % 2 == 0 ? "600 400" : "100 400"));
            Do("wait 5", rub);
            Assert.True(Active("Next"));
            // At the end of a stage the gauge mask is at its full height of 4.
            Assert.Equal(4f, Get<RectTransform>("GaugeMask").sizeDelta.y, 2);
            // The rub is repeated every 120 frames, and only while ScratchEffect is shown.
            Until(() => Saved().Contains("Flag5=1"), 60, () => { if (Active("ScratchEffect") && Time.frameCount % 120 == 0) Do(rub); });
            CloseBookToTitle();
        }

        [Fact]
        public void CaptureIviesCatchAshleyToWin()
        {
            LoseByTimeUp("Capture", "Flag6");
            Host.Start("Capture");
            Do("wait 5");
            for (var i = 1; i <= 4; i++)
                Do($"drag Ivy{i} 1 {ScreenOf("Ivy" + i)} {ScreenOf("Ashley", 40)}", "wait 0.2");
            Assert.Equal(4, Heard("se_cut"));
            Assert.Contains("Flag6=1", Saved());
            Assert.True(Active("Win"));
            CloseBookToTitle();
        }

        [Fact]
        public void OmakeViewerRunsActionsAndReturnsToTitle()
        {
            Directory.CreateDirectory(Dir);
            // A save with Flag1 unlocks omake 81 and leaves 82 disabled.
            File.WriteAllText(Path.Combine(Dir, "savedata.txt"), "Initialized=1\nFlag1=1\n");
            Host.Start("Title");
            Do("click StartButton", "wait 0.1");
            Assert.False(Active("81_disable"));
            Assert.True(Active("82_disable"));
            Do("click 81OmakeButton", "wait 1.5");
            Assert.Equal("Omake", Engine.SceneName);
            Assert.False(Active("Omake2") || Active("Heart") || Active("Fade"));
            Do("enter Omake1Touch");
            // Hovering before the first touch sets no custom cursor; after the touch it is "hand".
            Assert.Null(Cursor.current);
            Do("click Omake1Touch", "wait 1.2");
            Assert.True(Active("Heart") && Active("Fairy"));
            Assert.Equal("hand", Cursor.current.name);
            Assert.Contains("fairy_appear", Host.Show());
            Do("click Omake1Again", "wait 0.1");
            Assert.False(Active("Heart"));
            Assert.True(Active("Fade"));
            Do("click Omake1Back", "wait 2");
            Assert.Equal("Title", Engine.SceneName);
            Assert.True(Active("01ThunderBallButton"));
        }

        [Fact]
        public void SaveParamsAreWrittenAndReadBackAtTheNextStart()
        {
            Host.Start("Title");
            var config = ConfigManager.GetInstance();
            config.SetParam("Session", 5);
            config.SetSaveParam("Flag2", 1);
            Assert.True(config.Save());
            // Session is read back in the same run, but it is not written to the save.
            Assert.Equal(5, config.GetParam("Session"));
            Assert.Equal(Path.Combine(Dir, "savedata.txt"), config.SavePath);
            Assert.Equal((720, 960), (Screen.width, Screen.height));

            // A different data path starts from an empty save, so Flag2 gives the default.
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Dir + "-other");
            Host.Start("Title");
            Assert.Equal(0, ConfigManager.GetInstance().GetSaveParam("Flag2", 0));
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Dir);
            Host.Start("Title");
            config = ConfigManager.GetInstance();
            Assert.Equal(1, config.GetSaveParam("Flag2", 0));
            // Session starts at 0 again after a restart, while Flag2 was kept.
            Assert.Equal(0, config.GetParam("Session"));
            var keys = "";
            config.EnumrateSaveParams((k, v) => keys += $"{k}={v};");
            Assert.Contains("Flag2=1;", keys);
            config.ResetSaveParams();
            // After the reset, the default is returned.
            Assert.Equal(-1, config.GetSaveParam("Flag2", -1));
        }

        [Fact]
        public void SoundPlaysThroughConfigVolumeAndMute()
        {
            Host.Start("Title");
            var sound = ELSoundManager.GetInstance();
            sound.UpdateFloatData((int)ELSoundManager.VolumeType.Master, 0.5f);
            // Volume is stored as a percent: 0.5 is saved as 50.
            Assert.Contains("VolumeMaster=50", Saved());
            Assert.Equal(0.5f, sound.GetFloatData((int)ELSoundManager.VolumeType.Master));
            sound.PlaySoundEffect("se_click");
            Assert.EndsWith("play se_click volume 0.50", Log.Last());
            // With bool 0 set, se_ready is not heard and BGM 103 plays at volume 0.
            sound.UpdateBoolData(0, true);
            Assert.True(sound.GetBoolData(0));
            sound.PlaySoundEffectID(10);
            sound.PlayBGMID(103);
            Assert.Equal(0, Heard("se_ready"));
            Assert.EndsWith("play bgm_menu volume 0.00 loop", Log.Last());
        }

        [Fact]
        public void SpineEventPlaysItsPreloadedSound()
        {
            Host.Start("Title");
            // The title voice is triggered by its Spine event between 0.4 s and 0.6 s after start.
            Do("wait 0.4");
            Assert.Equal(0, Heard("voice_title"));
            Do("wait 0.2");
            Assert.Equal(1, Heard("voice_title"));
        }

        [Fact]
        public void GaugeMaskFollowsTheRate()
        {
            Host.Start("Bashosen");
            Do("wait 5", "drag ScratchArea 10 100 400 600 400 100 400 600 400 100 400 600 400");
            var size = Get<RectTransform>("GaugeMask").sizeDelta.y;
            Assert.InRange(size, 0.1f, 3.9f);
            // number is a percent of the 4-unit mask height: a size of 2 gives 50.
            Assert.Equal(size / 4 * 100, Get<GaugeBar>("Gauge").number, 2);
        }

        [Fact]
        public void PeelOffMouseReportsVerticalDragUntilPaused()
        {
            Host.Start("PeelOff");
            var go = Host.Find("PeelArea");
            var mouse = go.AddComponent<PeelOffMouse>();
            var reported = new System.Collections.Generic.List<float>();
            mouse.SetEvent(reported.Add);
            Do("drag PeelArea 2 360 500 360 440");
            // Reports are the drag's cumulative vertical offset per step: 500 to 440 in 2 steps
            // gives -30, then -60.
            Assert.Equal(new[] { -30f, -60f }, reported);
            mouse.isPause = true;
            // While paused, the whole drag reports nothing.
            Do("drag PeelArea 2 360 500 360 440");
            Assert.Equal(2, reported.Count);
            mouse.isPause = false;
            Do("drag PeelArea 2 360 500 360 440");
            Assert.Equal(4, reported.Count);
        }
    }
}
