// Stand-in for the Spine runtime (namespace Spine): a skeleton with named slots and skins, and an
// animation state that plays named animations of placeholder lengths on tracks. Nothing is drawn;
// the data (slot, skin and animation names with lengths) is placeholder data made with the scene.
using System;
using System.Collections.Generic;
using Spine.Unity;

namespace Spine {
    /// <summary>A named animation of a placeholder length in seconds.</summary>
    public class Animation {
        public string name;
        public float duration;

        public Animation(string name, float duration) {
            this.name = name;
            this.duration = duration;
        }
    }

    /// <summary>A slot of a skeleton: only its name and its tint colour.</summary>
    public class Slot {
        public readonly string Name;
        public float r = 1f, g = 1f, b = 1f, a = 1f;

        public Slot(string name) {
            Name = name;
        }

        public void SetToSetupPose() {
            r = g = b = a = 1f;
        }
    }

    public class Skeleton {
        public readonly SkeletonDataAsset Data;
        public readonly List<Slot> Slots = new List<Slot>();
        public string SkinName { get; private set; } = "default";
        public float r = 1f, g = 1f, b = 1f, a = 1f;

        public Skeleton(SkeletonDataAsset data) {
            Data = data;
            foreach (string slotName in data.slotNames) {
                Slots.Add(new Slot(slotName));
            }
        }

        /// <summary>The slot with this name, or null if the skeleton has none.</summary>
        public Slot FindSlot(string slotName) {
            return Slots.Find(s => s.Name == slotName);
        }

        /// <summary>Every skeleton has the "default" skin; any other must be in the data.</summary>
        public void SetSkin(string skinName) {
            if (skinName != "default" && !Data.skinNames.Contains(skinName)) {
                throw new ArgumentException("Skin not found: " + skinName, nameof(skinName));
            }
            SkinName = skinName;
        }

        public void SetToSetupPose() {
            SetSlotsToSetupPose();
        }

        public void SetSlotsToSetupPose() {
            foreach (Slot slot in Slots) {
                slot.SetToSetupPose();
            }
        }
    }

    /// <summary>An animation playing on a track of an AnimationState.</summary>
    public class TrackEntry {
        public Animation Animation { get; }
        public int TrackIndex { get; }
        public bool Loop;
        public float TrackTime;
        internal bool completed;

        internal TrackEntry(int trackIndex, Animation animation, bool loop) {
            TrackIndex = trackIndex;
            Animation = animation;
            Loop = loop;
        }
    }

    public class AnimationState {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        /// <summary>Raised when an animation reaches its end: once for a non-looping one, at
        /// every loop for a looping one.</summary>
        public event TrackEntryDelegate Complete;
        public float TimeScale { get; set; } = 1f;

        private readonly SkeletonDataAsset data;
        private readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public AnimationState(SkeletonDataAsset data) {
            this.data = data;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) {
            Animation animation = data.FindAnimation(animationName);
            if (animation == null) {
                throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            }
            while (tracks.Count <= trackIndex) {
                tracks.Add(null);
            }
            TrackEntry entry = new TrackEntry(trackIndex, animation, loop);
            tracks[trackIndex] = entry;
            return entry;
        }

        /// <summary>The entry playing on this track, or null.</summary>
        public TrackEntry GetCurrent(int trackIndex) {
            return trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        public void ClearTracks() {
            tracks.Clear();
        }

        public void Update(float delta) {
            delta *= TimeScale;
            foreach (TrackEntry entry in tracks.ToArray()) {
                if (entry == null) {
                    continue;
                }
                float before = entry.TrackTime, length = entry.Animation.duration;
                entry.TrackTime += delta;
                int ends;
                if (entry.Loop && length > 0f) {
                    ends = (int)(entry.TrackTime / length) - (int)(before / length);
                } else {
                    ends = !entry.completed && entry.TrackTime >= length ? 1 : 0;
                }
                for (int i = 0; i < ends && GetCurrent(entry.TrackIndex) == entry; i++) {
                    entry.completed = true;
                    Complete?.Invoke(entry);
                }
            }
        }
    }
}
