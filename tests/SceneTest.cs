using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Each test: a clean save folder, the example's scenes and typed input, and what the player heard and saw.</summary>
    public abstract class SceneTest : IDisposable
    {
        /// <summary>
        /// Every line the engine prints lands here for the whole test, so Heard counts across all
        /// Host.Start calls in one test, not per scene.
        /// </summary>
        protected readonly List<string> Log = new List<string>();
        /// <summary>
        /// A fresh folder per test instance, so a save written by one test is never read by
        /// another.
        /// </summary>
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "aldarex-test-" + Guid.NewGuid().ToString("N"));

        protected SceneTest()
        {
            // Set before any scene starts, so ConfigManager reads and writes savedata.txt inside
            // Dir.
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Dir);
            Engine.Output = Log.Add;
        }

        public void Dispose()
        {
            // The engine is reset and output restored before the folder is deleted.
            Engine.Reset();
            Engine.Output = Console.WriteLine;
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
        }

        protected static void Do(params string[] lines)
        {
            foreach (var l in lines) Host.Do(l);
        }

        protected static bool Active(string name)
        {
            // Host.Find throws ArgumentException for a name it cannot find; that counts as not
            // active.
            try { Host.Find(name); return true; }
            catch (ArgumentException) { return false; }
        }

        protected static T Get<T>(string name) => Host.Find(name).GetComponent<T>();

        protected string Saved()
        {
            var path = Path.Combine(Dir, "savedata.txt");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        /// <summary>
        /// The trailing space keeps "se_cut" from also matching a longer name that starts with it.
        /// </summary>
        protected int Heard(string sound) => Log.Count(l => l.StartsWith($"[sound] play {sound} "));

        /// <summary>Runs frames (calling each before every frame) until the condition holds, at most the given seconds.</summary>
        protected static void Until(Func<bool> done, float seconds, Action each = null)
        {
            // The condition is checked before each frame, so a condition that already holds runs
            // no frame. Time advances by Engine.FrameTime per step.
            for (var t = 0f; t < seconds && !done(); t += Engine.FrameTime)
            {
                each?.Invoke();
                Engine.Step();
            }
            Assert.True(done(), "condition not reached in time");
        }

        /// <summary>Screen point of an object, as "x y".</summary>
        protected static string ScreenOf(string name, float dy = 0)
        {
            var p = Camera.main.WorldToScreenPoint(Host.Find(name).transform.position);
            // Invariant format keeps the decimal separator out of the typed command, and whole
            // pixels keep it to two numbers.
            return FormattableString.Invariant($"{p.x:0} {p.y + dy:0}");
        }

        /// <summary>After a win or loss: the click that closes the book, then back on the title.</summary>
        protected void CloseBookToTitle()
        {
            Do("wait 2.5", "click ClickWait");
            Until(() => Engine.SceneName == "Title", 6);
        }

        /// <summary>A time-up: the timer runs out, Lose and TimeUp show, and the book closes back to Title.</summary>
        protected void LoseByTimeUp(string scene, string clearKey)
        {
            Host.Start(scene);
            // Thirty-five seconds is enough for the scene's timer to run out with no input.
            Do("wait 35");
            Assert.True(Active("Lose") && Active("TimeUp"));
            Assert.Equal(1, Heard("se_gameover"));
            Assert.DoesNotContain(clearKey + "=1", Saved());
            CloseBookToTitle();
            Assert.Equal(1, Heard("se_book_lose"));
        }
    }
}
