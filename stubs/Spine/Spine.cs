// Stand-in for the Spine runtime: skeleton of bones, slots, transform constraints, skins, point attachments and a track-based animation state (plain, for running the game's scripts without Spine).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    /// <summary>Setup data of one bone: its parent's name (null or empty for a root) and its position in the parent.</summary>
    [Serializable]
    public class BoneData { public string Name, Parent; public float X, Y; }

    [Serializable]
    public class SlotData { public string Name, Bone; }

    /// <summary>Moves its Bones toward the Target bone's position plus the offset, by the constraint's mix (translation only).</summary>
    [Serializable]
    public class TransformConstraintData { public string Name, Target; public float OffsetX, OffsetY; public string[] Bones = new string[0]; }

    /// <summary>A point attachment under a slot, in the slot bone's space; Skin null or empty means the default skin.</summary>
    [Serializable]
    public class PointData { public string Skin, Slot, Name; public float X, Y; }

    /// <summary>An animation is a name and a duration; it keys no bones.</summary>
    [Serializable]
    public class Animation { public string Name; public float Duration; }

    public class SkeletonData
    {
        public List<BoneData> Bones;
        public List<SlotData> Slots;
        public List<TransformConstraintData> TransformConstraints;
        public List<Animation> Animations;
        public Skin DefaultSkin = new Skin("default");
        public List<Skin> Skins = new List<Skin>();

        public SkeletonData(List<BoneData> bones, List<SlotData> slots, List<TransformConstraintData> constraints,
            List<string> skins, List<PointData> points, List<Animation> animations)
        {
            Bones = bones; Slots = slots; TransformConstraints = constraints; Animations = animations;
            Skins.Add(DefaultSkin);
            foreach (var s in skins) Skins.Add(new Skin(s));
            foreach (var p in points)
                (string.IsNullOrEmpty(p.Skin) ? DefaultSkin : FindSkin(p.Skin)).SetAttachment(p.Slot, p.Name, new PointAttachment { Name = p.Name, X = p.X, Y = p.Y });
        }

        public Skin FindSkin(string name) => Skins.Find(s => s.Name == name);
        public Animation FindAnimation(string name) => Animations.Find(a => a.Name == name);
    }

    public class Attachment { public string Name; }

    public class PointAttachment : Attachment
    {
        public float X, Y;

        public Vector3 GetWorldPosition(Bone bone, Transform skeletonTransform)
        {
            return skeletonTransform.TransformPoint(bone.GetSkeletonSpacePosition(new Vector2(X, Y)));
        }
    }

    /// <summary>Attachments by slot name and attachment name.</summary>
    public class Skin
    {
        public string Name;
        private readonly Dictionary<(string, string), Attachment> m_attachments = new Dictionary<(string, string), Attachment>();

        public Skin(string name) { Name = name; }

        internal void SetAttachment(string slot, string name, Attachment a) => m_attachments[(slot, name)] = a;
        public Attachment GetAttachment(string slot, string name) => m_attachments.TryGetValue((slot, name), out var a) ? a : null;

        public void AddSkin(Skin skin)
        {
            foreach (var e in skin.m_attachments) m_attachments[e.Key] = e.Value;
        }
    }

    /// <summary>
    /// Local pose X, Y, ScaleX, ScaleY; world (skeleton space) WorldX, WorldY and the accumulated world scale,
    /// computed by Skeleton.UpdateWorldTransform (no rotation).
    /// </summary>
    public class Bone
    {
        public BoneData Data;
        public Bone Parent;
        public Skeleton Skeleton;
        public float X, Y, ScaleX = 1f, ScaleY = 1f;
        public float WorldX, WorldY, WorldScaleX = 1f, WorldScaleY = 1f;

        public Bone(BoneData data, Skeleton skeleton, Bone parent) { Data = data; Skeleton = skeleton; Parent = parent; }

        public void SetToSetupPose() { X = Data.X; Y = Data.Y; ScaleX = ScaleY = 1f; }

        private void GetParentSpace(out float x, out float y, out float sx, out float sy)
        {
            if (Parent == null) { x = y = 0f; sx = Skeleton.ScaleX; sy = Skeleton.ScaleY; }
            else { x = Parent.WorldX; y = Parent.WorldY; sx = Parent.WorldScaleX; sy = Parent.WorldScaleY; }
        }

        public void UpdateWorldTransform()
        {
            GetParentSpace(out var x, out var y, out var sx, out var sy);
            WorldX = x + X * sx; WorldY = y + Y * sy;
            WorldScaleX = sx * ScaleX; WorldScaleY = sy * ScaleY;
        }

        public Vector2 GetSkeletonSpacePosition() => new Vector2(WorldX, WorldY);

        /// <summary>A point given in this bone's space, in skeleton space.</summary>
        public Vector2 GetSkeletonSpacePosition(Vector2 local) => new Vector2(WorldX + local.x * WorldScaleX, WorldY + local.y * WorldScaleY);

        /// <summary>Sets the local position so the next world update puts the bone at p (skeleton space).</summary>
        public void SetPositionSkeletonSpace(Vector2 p)
        {
            GetParentSpace(out var x, out var y, out var sx, out var sy);
            X = (p.x - x) / sx; Y = (p.y - y) / sy;
        }
    }

    public class Slot
    {
        public SlotData Data;
        public Bone Bone;

        public Slot(SlotData data, Bone bone) { Data = data; Bone = bone; }
    }

    public class TransformConstraint
    {
        public TransformConstraintData Data;
        internal List<Bone> Bones = new List<Bone>();
        public Bone Target;
        public float MixX, MixY;

        public void Apply()
        {
            foreach (var b in Bones)
            {
                b.WorldX += (Target.WorldX + Data.OffsetX - b.WorldX) * MixX;
                b.WorldY += (Target.WorldY + Data.OffsetY - b.WorldY) * MixY;
            }
        }
    }

    public class Skeleton
    {
        public SkeletonData Data;
        private readonly List<Bone> Bones = new List<Bone>();
        private readonly List<Slot> Slots = new List<Slot>();
        private readonly List<TransformConstraint> TransformConstraints = new List<TransformConstraint>();
        public Skin Skin;
        public float ScaleX = 1f, ScaleY = 1f;

        /// <summary>Bones must be listed after their parent.</summary>
        public Skeleton(SkeletonData data)
        {
            Data = data;
            foreach (var b in data.Bones) Bones.Add(new Bone(b, this, FindBone(b.Parent)));
            foreach (var s in data.Slots) Slots.Add(new Slot(s, FindBone(s.Bone)));
            foreach (var c in data.TransformConstraints)
                TransformConstraints.Add(new TransformConstraint { Data = c, Target = FindBone(c.Target), Bones = new List<Bone>(Array.ConvertAll(c.Bones, FindBone)) });
            SetToSetupPose();
            UpdateWorldTransform();
        }

        public Bone FindBone(string name) => Bones.Find(b => b.Data.Name == name);
        public int FindSlotIndex(string name) => Slots.FindIndex(s => s.Data.Name == name);
        public Slot FindSlot(string name) => Slots.Find(s => s.Data.Name == name);
        public TransformConstraint FindTransformConstraint(string name) => TransformConstraints.Find(c => c.Data.Name == name);

        /// <summary>Looks in the current skin, then in the default skin.</summary>
        public Attachment GetAttachment(string slotName, string attachmentName)
        {
            return Skin?.GetAttachment(slotName, attachmentName) ?? Data.DefaultSkin.GetAttachment(slotName, attachmentName);
        }

        public void SetSkin(Skin skin) { Skin = skin; }

        /// <summary>Bones back to their setup position and scale, constraints to mix 0 (the animated pose).</summary>
        public void SetToSetupPose()
        {
            foreach (var b in Bones) b.SetToSetupPose();
            foreach (var c in TransformConstraints) c.MixX = c.MixY = 0f;
        }

        public void UpdateWorldTransform()
        {
            foreach (var b in Bones) b.UpdateWorldTransform();
            foreach (var c in TransformConstraints) c.Apply();
        }
    }

    public class TrackEntry
    {
        public Animation Animation;
        public bool Loop;
        /// <summary>Seconds on the previous entry's track time at which a queued entry starts.</summary>
        internal float Delay;
        public float TrackTime;
        public float MixDuration;
        internal TrackEntry Next;

        /// <summary>Raised when a non-looping entry has played its duration, and at the end of every loop of a looping one.</summary>
        public event AnimationState.TrackEntryDelegate Complete;

        internal void OnComplete() => Complete?.Invoke(this);
    }

    /// <summary>One current entry per track, each with a queue of entries to follow it.</summary>
    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        private readonly SkeletonData m_data;
        private readonly List<TrackEntry> m_tracks = new List<TrackEntry>();

        public AnimationState(SkeletonData data) { m_data = data; }

        public TrackEntry GetCurrent(int trackIndex) => trackIndex < m_tracks.Count ? m_tracks[trackIndex] : null;

        private TrackEntry NewEntry(string animationName, bool loop)
        {
            var a = m_data.FindAnimation(animationName) ?? throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            return new TrackEntry { Animation = a, Loop = loop };
        }

        /// <summary>Replaces the track's current entry and drops its queue.</summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var e = NewEntry(animationName, loop);
            while (m_tracks.Count <= trackIndex) m_tracks.Add(null);
            m_tracks[trackIndex] = e;
            return e;
        }

        /// <summary>
        /// Queues after the track's last entry; a delay of 0 or less counts from the end of that entry's duration.
        /// On an empty track the entry starts at once.
        /// </summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var last = GetCurrent(trackIndex);
            if (last == null) return SetAnimation(trackIndex, animationName, loop);
            while (last.Next != null) last = last.Next;
            var e = NewEntry(animationName, loop);
            e.Delay = delay <= 0f ? Math.Max(0f, last.Animation.Duration + delay) : delay;
            last.Next = e;
            return e;
        }

        public void ClearTracks() { m_tracks.Clear(); }

        /// <summary>Advances every track, raises Complete, and moves on to a queued entry once its delay is reached.</summary>
        public void Update(float delta)
        {
            for (var i = 0; i < m_tracks.Count; i++)
            {
                var e = m_tracks[i];
                if (e == null) continue;
                var d = e.Animation.Duration;
                int Loops(float t) { var n = d > 0f ? (int)(t / d) : (t > 0f ? 1 : 0); return e.Loop ? n : Math.Min(n, 1); }
                var before = Loops(e.TrackTime);
                e.TrackTime += delta;
                if (Loops(e.TrackTime) > before) e.OnComplete();
                // A Complete handler may have replaced or cleared the track.
                if (i < m_tracks.Count && m_tracks[i] == e && e.Next != null && e.TrackTime >= e.Next.Delay)
                {
                    e.Next.TrackTime = e.TrackTime - e.Next.Delay;
                    m_tracks[i] = e.Next;
                }
            }
        }
    }
}
