// Stand-in for the Spine runtime (Spine.AnimationState and friends): a small, plain
// model of Spine's animation tracks, written for the project's callers. Not Spine's code.
using System;
using System.Collections.Generic;

namespace Spine
{
    /// <summary>Name of a user event defined in the skeleton data.</summary>
    public class EventData
    {
        public EventData(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>A user event keyed at a time inside an animation.</summary>
    public class Event
    {
        public Event(float time, EventData data) { Time = time; Data = data; }
        public EventData Data { get; }
        public float Time { get; }
    }

    /// <summary>An animation: a name, a duration and the events keyed in it.</summary>
    public class Animation
    {
        internal readonly List<Event> events = new List<Event>();

        public Animation(string name, float duration, IEnumerable<Event> events = null)
        {
            Name = name;
            Duration = duration;
            if (events != null) this.events.AddRange(events);
            this.events.Sort((a, b) => a.Time.CompareTo(b.Time));
        }

        public string Name { get; }
        public float Duration { get; }
    }

    /// <summary>One animation playing (or queued) on a track.</summary>
    public class TrackEntry
    {
        internal TrackEntry next;
        internal bool completed;
        internal int loopsDone;

        internal TrackEntry(int trackIndex, Animation animation, bool loop)
        {
            TrackIndex = trackIndex;
            Animation = animation;
            Loop = loop;
        }

        public int TrackIndex { get; }
        public Animation Animation { get; }
        public bool Loop { get; set; }
        public float TrackTime { get; set; }
        /// <summary>Queued entry: seconds after the previous entry started. Current entry: seconds still to wait.</summary>
        public float Delay { get; set; }
        /// <summary>
        /// MixDuration is only stored and never read, so no blending happens; Spine crossfades from
        /// the previous entry over this time.
        /// </summary>
        public float MixDuration { get; set; }

        public override string ToString() { return Animation.Name; }
    }

    /// <summary>Plays animations on tracks and reports Start / Event / Complete.</summary>
    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        static readonly Animation EmptyAnimation = new Animation("<empty>", 0);

        readonly Dictionary<string, Animation> animations = new Dictionary<string, Animation>();
        readonly List<TrackEntry> tracks = new List<TrackEntry>();

        /// <summary>
        /// Takes the animations directly, whereas Spine's AnimationState is built from an
        /// AnimationStateData that also holds default mix times.
        /// </summary>
        public AnimationState(IEnumerable<Animation> animations)
        {
            if (animations != null)
                foreach (var a in animations) this.animations[a.Name] = a;
        }

        public event TrackEntryDelegate Start;
        public event TrackEntryDelegate Complete;
        public event TrackEntryEventDelegate Event;

        public float TimeScale { get; set; } = 1f;

        /// <summary>The current entry of each track (null where a track is empty).</summary>
        public IReadOnlyList<TrackEntry> Tracks { get { return tracks; } }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex >= 0 && trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            return SetCurrent(new TrackEntry(trackIndex, Find(animationName), loop));
        }

        public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
        {
            var entry = new TrackEntry(trackIndex, EmptyAnimation, false) { MixDuration = mixDuration };
            return SetCurrent(entry);
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            return Queue(new TrackEntry(trackIndex, Find(animationName), loop), delay);
        }

        public TrackEntry AddEmptyAnimation(int trackIndex, float mixDuration, float delay)
        {
            var entry = new TrackEntry(trackIndex, EmptyAnimation, false) { MixDuration = mixDuration };
            return Queue(entry, delay);
        }

        /// <summary>Advances every track by delta * TimeScale seconds, firing callbacks.</summary>
        public void Update(float delta)
        {
            // Start, Event and Complete fire from Update itself, and there is no Apply; in Spine,
            // user events and completions are raised while the animation is applied to a skeleton.
            delta *= TimeScale;
            if (delta <= 0) return;
            for (int i = 0; i < tracks.Count; i++) UpdateTrack(i, delta);
        }

        Animation Find(string animationName)
        {
            Animation animation;
            if (animationName == null || !animations.TryGetValue(animationName, out animation))
                throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            return animation;
        }

        TrackEntry SetCurrent(TrackEntry entry)
        {
            while (tracks.Count <= entry.TrackIndex) tracks.Add(null);
            tracks[entry.TrackIndex] = entry; // drops the old entry and its queue
            // Spine raises Interrupt (and later End) for the replaced entry and Dispose for any
            // dropped queued entries; here only Start is raised.
            Start?.Invoke(entry);
            return entry;
        }

        TrackEntry Queue(TrackEntry entry, float delay)
        {
            var last = GetCurrent(entry.TrackIndex);
            if (last == null)
            {
                entry.Delay = delay > 0 ? delay : 0;
                return SetCurrent(entry);
            }
            while (last.next != null) last = last.next;
            // A non-positive delay counts back from the previous entry's duration without
            // subtracting any mix time, unlike Spine, which also subtracts the mix duration.
            entry.Delay = delay > 0 ? delay : Math.Max(0, last.Animation.Duration + delay);
            last.next = entry;
            return entry;
        }

        void UpdateTrack(int index, float delta)
        {
            var entry = tracks[index];
            if (entry == null) return;
            if (entry.Delay > 0)
            {
                entry.Delay -= delta;
                if (entry.Delay > 0) return;
                delta = -entry.Delay;
                entry.Delay = 0;
            }
            for (int guard = 0; guard < 1000; guard++)
            {
                float from = entry.TrackTime, end = from + delta, to = end;
                var next = entry.next;
                bool switching = next != null && next.Delay <= end;
                if (switching) to = Math.Max(next.Delay, from);
                entry.TrackTime = to;
                if (!Advance(entry, from, to) || !switching) return;

                tracks[index] = next;
                next.Delay = 0;
                next.TrackTime = 0;
                Start?.Invoke(next);
                if (tracks[index] != next) return;
                entry = next;
                delta = end - to;
            }
        }

        // Fires events and completions for entry's time going from 'from' to 'to'.
        // Returns false when a callback replaced the entry (stop processing it).
        bool Advance(TrackEntry entry, float from, float to)
        {
            float duration = entry.Animation.Duration;
            if (!entry.Loop || duration <= 0)
            {
                if (entry.completed && !entry.Loop) return true;
                bool ends = to >= duration;
                if (!FireEvents(entry, from, to, ends ? duration : -1)) return false;
                if (ends && !(entry.Loop && to == from))
                {
                    entry.completed = true;
                    Complete?.Invoke(entry);
                    if (tracks[entry.TrackIndex] != entry) return false;
                }
                return true;
            }
            int loops = entry.loopsDone; // completions fired so far
            if (from < loops * duration || from >= (loops + 1) * duration) loops = (int)Math.Floor(from / duration);
            while (true)
            {
                float start = loops * duration, stop = start + duration;
                bool ends = to >= stop;
                float a = Math.Max(from, start) - start, b = Math.Min(to, stop) - start;
                if (!FireEvents(entry, a, b, ends ? duration : -1)) return false;
                if (!ends) return true;
                entry.loopsDone = ++loops;
                Complete?.Invoke(entry);
                if (tracks[entry.TrackIndex] != entry) return false;
            }
        }

        // Events with from <= time < to, plus those at exactly 'endInclusive' when the end is reached.
        bool FireEvents(TrackEntry entry, float from, float to, float endInclusive)
        {
            foreach (var e in entry.Animation.events)
            {
                if (e.Time < from || (e.Time >= to && e.Time > endInclusive)) continue;
                Event?.Invoke(entry, e);
                if (tracks[entry.TrackIndex] != entry) return false;
            }
            return true;
        }
    }
}
