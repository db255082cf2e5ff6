// Stand-in for the Spine runtime's Unity layer (Spine.Unity): a data asset holding animation
// and slot names, and the two components that play it. Written for the project's callers. Not Spine's code.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
    /// <summary>Anything that exposes a Spine AnimationState.</summary>
    public interface IAnimationStateComponent
    {
        AnimationState AnimationState { get; }
    }

    /// <summary>What a skeleton data asset provides: animations (with their events) and slot names.</summary>
    public class SkeletonDataAsset : ScriptableObject
    {
        [Serializable]
        public class EventInfo
        {
            public string name;
            public float time;
        }

        [Serializable]
        public class AnimationInfo
        {
            public string name;
            public float duration;
            public List<EventInfo> events = new List<EventInfo>();
        }

        public List<AnimationInfo> animations = new List<AnimationInfo>();
        public List<string> slotNames = new List<string>();

        /// <summary>Adds an animation; events are given as pairs: "eventName", time, "eventName", time, ...</summary>
        public SkeletonDataAsset AddAnimation(string name, float duration, params object[] eventNameTimePairs)
        {
            var info = new AnimationInfo { name = name, duration = duration };
            eventNameTimePairs = eventNameTimePairs ?? new object[0];
            if (eventNameTimePairs.Length % 2 != 0)
                throw new ArgumentException("Expected pairs of event name and time.", nameof(eventNameTimePairs));
            for (int i = 0; i < eventNameTimePairs.Length; i += 2)
                info.events.Add(new EventInfo { name = (string)eventNameTimePairs[i], time = Convert.ToSingle(eventNameTimePairs[i + 1]) });
            animations.Add(info);
            return this;
        }

        /// <summary>Adds slots (initially without attachment).</summary>
        public SkeletonDataAsset AddSlots(params string[] names)
        {
            slotNames.AddRange(names);
            return this;
        }

        // Builds a fresh Skeleton and AnimationState from an asset (empty ones when the asset is null).
        internal static void Build(SkeletonDataAsset asset, out Skeleton skeleton, out AnimationState state)
        {
            var list = new List<Spine.Animation>();
            if (asset != null)
            {
                var eventData = new Dictionary<string, EventData>();
                foreach (var a in asset.animations)
                {
                    var events = new List<Spine.Event>();
                    foreach (var e in a.events)
                    {
                        EventData data;
                        if (!eventData.TryGetValue(e.name, out data)) eventData[e.name] = data = new EventData(e.name);
                        events.Add(new Spine.Event(e.time, data));
                    }
                    list.Add(new Spine.Animation(a.name, a.duration, events));
                }
            }
            skeleton = new Skeleton(asset != null ? asset.slotNames : null);
            state = new AnimationState(list);
        }
    }

    /// <summary>Placeholder for the mesh-generation instruction passed to GenerateMeshOverride.</summary>
    public class SkeletonRendererInstruction
    {
    }

    /// <summary>A skeleton shown in the world. Built from skeletonDataAsset on first use; advanced every frame.</summary>
    public class SkeletonAnimation : MonoBehaviour, IAnimationStateComponent
    {
        public delegate void InstructionDelegate(SkeletonRendererInstruction instruction);

        public SkeletonDataAsset skeletonDataAsset;
        public float timeScale = 1f;
        public bool useClipping = true;
        public bool disableRenderingOnOverride = true;
        [NonSerialized] public readonly List<Slot> separatorSlots = new List<Slot>();

        readonly Dictionary<Slot, Material> customSlotMaterials = new Dictionary<Slot, Material>();
        InstructionDelegate generateMeshOverride;
        Skeleton builtSkeleton;
        AnimationState builtState;

        /// <summary>Never invoked here (nothing is rendered); kept so handlers can be added.</summary>
        public event InstructionDelegate GenerateMeshOverride
        {
            add { generateMeshOverride += value; }
            remove { generateMeshOverride -= value; }
        }

        public Dictionary<Slot, Material> CustomSlotMaterials { get { return customSlotMaterials; } }
        public AnimationState state { get { Initialize(); return builtState; } }
        public AnimationState AnimationState { get { return state; } }
        public Skeleton skeleton { get { Initialize(); return builtSkeleton; } }
        public Skeleton Skeleton { get { return skeleton; } }

        void Initialize()
        {
            if (builtState == null) SkeletonDataAsset.Build(skeletonDataAsset, out builtSkeleton, out builtState);
        }

        private void Update()
        {
            state.Update(Time.deltaTime * timeScale);
        }
    }

    /// <summary>A skeleton shown in the UI. Built from skeletonDataAsset on first use; advanced every frame.</summary>
    public class SkeletonGraphic : MonoBehaviour, IAnimationStateComponent
    {
        public SkeletonDataAsset skeletonDataAsset;
        public Color color = Color.white;
        public float timeScale = 1f;

        Skeleton builtSkeleton;
        AnimationState builtState;

        public AnimationState AnimationState { get { Initialize(); return builtState; } }
        public Skeleton Skeleton { get { Initialize(); return builtSkeleton; } }

        void Initialize()
        {
            if (builtState == null) SkeletonDataAsset.Build(skeletonDataAsset, out builtSkeleton, out builtState);
        }

        private void Update()
        {
            AnimationState.Update(Time.deltaTime * timeScale);
        }
    }
}

namespace Spine.Unity.AttachmentTools
{
    /// <summary>Empty: the project only imports this namespace.</summary>
    public static class AtlasUtilities
    {
    }
}
