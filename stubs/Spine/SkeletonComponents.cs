// Stand-in for the Spine runtime's engine side (namespace Spine.Unity): the placeholder skeleton
// data asset, the SkeletonAnimation and SkeletonGraphic components that build a Skeleton and an
// AnimationState from it and advance them every frame while enabled, and the SetColor extensions.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity {
    /// <summary>Placeholder skeleton data made with the scene: slot names, skin names (besides
    /// "default", which every skeleton has) and animations with their lengths.</summary>
    public class SkeletonDataAsset {
        public List<string> slotNames = new List<string>();
        public List<string> skinNames = new List<string>();
        public List<Animation> animations = new List<Animation>();

        public Animation FindAnimation(string animationName) {
            return animations.Find(x => x.name == animationName);
        }
    }

    /// <summary>The skeleton and state one component built. A copy made by Instantiate gets the
    /// original's field too, so the owner tells whose they are and the copy builds its own.</summary>
    internal sealed class SkeletonInstance {
        internal readonly object owner;
        internal readonly Skeleton skeleton;
        internal readonly AnimationState state;

        internal SkeletonInstance(object owner, SkeletonDataAsset data) {
            this.owner = owner;
            skeleton = new Skeleton(data);
            state = new AnimationState(data);
        }
    }

    public class SkeletonAnimation : MonoBehaviour {
        public SkeletonDataAsset skeletonDataAsset;
        public float timeScale = 1f;

        [NonSerialized] private SkeletonInstance built;

        /// <summary>Built from the data on first use (scripts of a parent object read it in their
        /// Awake, which may run before this one's); null while no data is given.</summary>
        private SkeletonInstance Built {
            get {
                if ((built == null || !ReferenceEquals(built.owner, this)) && skeletonDataAsset != null) {
                    built = new SkeletonInstance(this, skeletonDataAsset);
                }
                return built != null && ReferenceEquals(built.owner, this) ? built : null;
            }
        }

        public Skeleton Skeleton => Built?.skeleton;
        public AnimationState state => Built?.state;

        /// <summary>The name of track 0's current animation, or null.</summary>
        public string AnimationName => state?.GetCurrent(0)?.Animation.name;

        private void Awake() {
            _ = Built;
        }

        private void Update() {
            state?.Update(Time.deltaTime * timeScale);
        }
    }

    public class SkeletonGraphic : MaskableGraphic {
        public SkeletonDataAsset skeletonDataAsset;

        [NonSerialized] private SkeletonInstance built;
        private SkeletonInstance Built => built != null && ReferenceEquals(built.owner, this) ? built : null;

        /// <summary>Null until the component has built its skeleton from the data in Awake (or,
        /// for data given after Awake, in its next Update).</summary>
        public Skeleton Skeleton => Built?.skeleton;
        public AnimationState AnimationState => Built?.state;

        private void Build() {
            if (Built == null && skeletonDataAsset != null) {
                built = new SkeletonInstance(this, skeletonDataAsset);
            }
        }

        private void Awake() {
            Build();
        }

        private void Update() {
            Build();
            AnimationState?.Update(Time.deltaTime);
        }
    }

    public static class SkeletonExtensions {
        public static void SetColor(this Slot slot, Color color) {
            slot.r = color.r;
            slot.g = color.g;
            slot.b = color.b;
            slot.a = color.a;
        }

        public static void SetColor(this Skeleton skeleton, Color color) {
            skeleton.r = color.r;
            skeleton.g = color.g;
            skeleton.b = color.b;
            skeleton.a = color.a;
        }
    }
}
