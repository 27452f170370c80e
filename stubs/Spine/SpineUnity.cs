// Stand-in for the Spine Unity runtime: skeleton data asset, skeleton renderer and animation component, inspector attributes (plain, for running the game's scripts without Spine).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SpineAttributeBase : Attribute { public string dataField = ""; }

    public class SpineBone : SpineAttributeBase { }
    public class SpineAnimation : SpineAttributeBase { }

    public delegate void UpdateBonesDelegate(ISkeletonAnimation animated);

    public interface ISkeletonAnimation
    {
        event UpdateBonesDelegate UpdateWorld;
        event UpdateBonesDelegate UpdateComplete;
    }

    /// <summary>
    /// The skeleton's data as the host supplies it (the art is missing): bones (parents first), slots, transform
    /// constraints, skin names, point attachments and animations with their durations.
    /// </summary>
    public class SkeletonDataAsset : ScriptableObject
    {
        public List<BoneData> bones = new List<BoneData>();
        public List<SlotData> slots = new List<SlotData>();
        public List<TransformConstraintData> transformConstraints = new List<TransformConstraintData>();
        public List<string> skins = new List<string>();
        public List<PointData> points = new List<PointData>();
        public List<Animation> animations = new List<Animation>();

        /// <summary>Built anew from the lists on each call.</summary>
        public SkeletonData GetSkeletonData(bool quiet)
        {
            return new SkeletonData(bones, slots, transformConstraints, skins, points, animations);
        }
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public delegate void SkeletonRendererDelegate(SkeletonRenderer skeletonRenderer);

        /// <summary>Raised each time Initialize builds the skeleton.</summary>
        public event SkeletonRendererDelegate OnRebuild;

        public SkeletonDataAsset skeletonDataAsset;
        public Skeleton skeleton;
        public bool valid;

        /// <summary>Builds the skeleton from skeletonDataAsset unless already valid; overwrite rebuilds it.</summary>
        public virtual void Initialize(bool overwrite)
        {
            if (valid && !overwrite) return;
            valid = false;
            skeleton = null;
            if (!skeletonDataAsset) return;
            skeleton = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
            valid = true;
            OnRebuild?.Invoke(this);
        }

        protected virtual void Awake()
        {
            Initialize(false);
        }
    }

    /// <summary>
    /// Update advances the animation state by the frame's delta; LateUpdate (DoLateUpdate) computes the world
    /// transforms, raises UpdateWorld, computes them again so the handlers' bone changes show, then raises
    /// UpdateComplete.
    /// </summary>
    public class SkeletonAnimationPP : SkeletonRenderer, ISkeletonAnimation
    {
        public AnimationState state;

        public event UpdateBonesDelegate UpdateWorld;
        public event UpdateBonesDelegate UpdateComplete;

        public override void Initialize(bool overwrite)
        {
            if (valid && !overwrite) return;
            state = skeletonDataAsset ? new AnimationState(skeletonDataAsset.GetSkeletonData(false)) : null;
            base.Initialize(overwrite);
        }

        private void Update()
        {
            Update(Time.deltaTime);
        }

        public void Update(float delta)
        {
            if (!valid) return;
            state.Update(delta);
        }

        private void LateUpdate()
        {
            DoLateUpdate();
        }

        public void DoLateUpdate()
        {
            if (!valid) return;
            skeleton.UpdateWorldTransform();
            UpdateWorld?.Invoke(this);
            skeleton.UpdateWorldTransform();
            UpdateComplete?.Invoke(this);
        }
    }
}
