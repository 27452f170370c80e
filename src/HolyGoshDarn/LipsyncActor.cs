/*
 * Drives a Spine character's face from lipsync data. Lip and expression animations go onto their
 * own animation tracks, and eye look-at works by moving transform-constraint targets. Playback and
 * the editor preview call SampleLipsync or UpdatePreviewEditor with a time t; these advance a
 * frame index per channel and push lips, expressions, pupil sizes and eye-dart directions into the
 * setters and LookData fields. The skeleton's UpdateWorld event then applies the stored state on
 * each update: first the pupil bone scale, then the highest-priority valid look target (dart, then
 * secondary, then primary). Slots, constraints and the eye center are cached from the current
 * LipsyncTarget in Start, InitializeFromEditor and after each skeleton rebuild, so the update hook
 * reads cached objects instead of looking them up every frame.
 */
using System;
using ObvoLin.DialogSystem;
using ObvoLin.Lipsync;
using Spine;
using Spine.Unity;
using UnityEngine;
using Object = UnityEngine.Object;

namespace HolyGoshDarn
{
    public class LipsyncActor : LipsyncBehaviour
    {
        [SerializeField]
        private SkeletonAnimationPP m_skeleton;

        /// <summary>
        /// Rig descriptions. Start initializes every entry and makes the first one current;
        /// InitializeFromEditor replaces the array with a single target.
        /// </summary>
        [SerializeField]
        private LipsyncTarget[] m_targets;

        /// <summary>
        /// Null when m_targets is empty. SetLips, SetExpression, the init methods and the update
        /// hook then return early.
        /// </summary>
        private LipsyncTarget _currentTarget;


        /// <summary>
        /// Pupil size at the moment a non-instant expression frame starts. SampleExpression lerps
        /// from this value to the frame's PupilSize on later samples.
        /// </summary>
        private float _cachedPupilSize;

        [SpineAnimation]
        [SerializeField]
        private string m_defaultMouth;

        /// <summary>
        /// Start sets this to 6 and applies it with SetLips, so the rig starts on that lip index of
        /// the current target.
        /// </summary>
        private byte m_defaultMouthByte;

        /// <summary>
        /// _pupilSize is the requested size clamped to 0..1. _pupilRealSize is that value mapped
        /// through the target's GetPupilSize, and it is written as the X and Y scale of the pupil
        /// bones.
        /// </summary>
        private float _pupilSize = 0.5f;
        private float _pupilRealSize = 1f;

        /// <summary>
        /// These stay empty until InitializePupils and InitializeLookAt fill them, so the update
        /// loops and ResetLookMix do nothing before then.
        /// </summary>
        private Slot[] _pupils = new Slot[0];

        private PointAttachment _eyeCenter;
        private Bone _eyeCenterBone;

        private TransformConstraint[] _lookAtConstraints = new TransformConstraint[0];

        /// <summary>
        /// Last applied frame index for each channel; -1 means nothing has been applied since
        /// OnStartLipsync or ResetPreview.
        /// </summary>
        private int _currentIndexLips = -1;
        private int _currentIndexExpression = -1;
        private int _currentIndexGestures = -1;
        private int _currentIndexEyes = -1;

        /// <summary>
        /// Seconds after SampleLastFrame before the update hook drops an unforced eye dart.
        /// </summary>
        [SerializeField]
        private float _eyeDartTimeout = 1f;

        private bool _lipsyncActive;
        /// <summary>
        /// Time.time when SampleLastFrame ran; the update hook compares it with _eyeDartTimeout.
        /// </summary>
        private float _lastLipsyncTimestamp;

        /// <summary>
        /// Frames that are interpolated between samples. They are null after a reset, so the
        /// between-frame lerp branches are skipped.
        /// </summary>
        private TimeStampExpression _currentExpressionFrame;
        private TimeStampEyeDart _currentEyeDartFrame;

        /// <summary>
        /// True while the look-at constraints are mixed in, so ResetLookMix runs once when no look
        /// target is left instead of on every update.
        /// </summary>
        private bool _lookMixOn;

        [SerializeField]
        private DialogActor _actor;

        private ILookDataContainer _lookDataContainer;

        private bool _hasLookContainer;

        public Transform LookTarget;

        /// <summary>
        /// Passing null clears the container, and the three look properties fall back to the
        /// serialized LookData fields.
        /// </summary>
        public void RegisterLookDataContainer(ILookDataContainer c)
        {
            _lookDataContainer = c;
            _hasLookContainer  = _lookDataContainer != null;
        }

        [SerializeField] private LookData _primaryTarget   = new(false);
        [SerializeField] private LookData _secondaryTarget = new(false);
        [SerializeField] private LookData _dartTarget      = new(true);

        /// <summary>
        /// LookData is a reference type: the Look and Reset methods assign fields on the object
        /// returned here, and those writes persist on the container's or the field's instance.
        /// </summary>
        private LookData
            primaryTarget
        {
            get { return _hasLookContainer ? _lookDataContainer.primaryTarget : _primaryTarget; }
        }

        private LookData
            secondaryTarget
        {
            get { return _hasLookContainer ? _lookDataContainer.secondaryTarget : _secondaryTarget; }
        }

        private LookData
            dartTarget
        {
            get { return _hasLookContainer ? _lookDataContainer.dartTarget : _dartTarget; }
        }

        public override Vector3 GetLookTarget()
        {
            return LookTarget.position;
        }

        /// <summary>
        /// Unity calls this when the component is added or reset in the editor; it picks up the
        /// skeleton on the same GameObject.
        /// </summary>
        private void Reset()
        {
            m_skeleton = GetComponent<SkeletonAnimationPP>();
        }

        private void Awake()
        {
            // Registering in Awake means the look properties already point at the actor's LookData
            // when Start and the first update run.
            if (_actor) RegisterLookDataContainer(_actor);
        }

        private void Start()
        {
            // Targets are initialized before SetLips and the pupil and look-at setup below read
            // from them.
            for (var i = 0; i < m_targets.Length; i++)
            {
                m_targets[i].Initialize();
            }

            if (m_targets.Length > 0)
            {
                _currentTarget = m_targets[0];
            }

            if (m_skeleton)
            {
                // Removing each handler before adding it keeps exactly one subscription even if
                // this runs again, because removing a handler that is absent does nothing.
                m_skeleton.UpdateWorld -= OnSkeletonUpdateWorld;
                m_skeleton.UpdateWorld += OnSkeletonUpdateWorld;

                m_skeleton.UpdateComplete -= OnSkeletonUpdateComplete;
                m_skeleton.UpdateComplete += OnSkeletonUpdateComplete;

                m_skeleton.OnRebuild -= OnSkeletonRebuild;
                m_skeleton.OnRebuild += OnSkeletonRebuild;
            }

            m_defaultMouthByte = 6;

            SetLips(m_defaultMouthByte);

            // A later rebuild repeats these same lookups through OnSkeletonRebuild.
            InitializePupils();
            InitializeLookAt();
        }

        /// <summary>
        /// Looks up the animation for lip index l in the current target and starts it on
        /// LipsyncTrack without looping. An index the target lacks leaves the track unchanged.
        /// </summary>
        public override void SetLips(byte l)
        {
            if (!_currentTarget)
            {
                return;
            }

            if (_currentTarget.TryGetLip(l, out var lip))
            {
                m_skeleton.state.SetAnimation(LipsyncTrack, lip, false);
            }
        }

        public override void SetLips(LipsyncLookupTable.Lips s)
        {
            SetLips((byte)s);
        }

        public override void SetExpression(int expression, float mix, float p)
        {
            SetExpression(expression, mix);
            SetPupil(p);
        }

        /// <summary>
        /// MixDuration on the returned track entry sets how many seconds Spine crossfades from the
        /// previous animation on ExpressionTrack. An expression ID the target lacks changes
        /// nothing.
        /// </summary>
        public override void SetExpression(int expression, float mix)
        {
            if (!_currentTarget)
            {
                return;
            }

            if (_currentTarget.TryGetExpression(expression, out var e))
            {
                m_skeleton.state.SetAnimation(ExpressionTrack, e.animation, false).MixDuration = mix;
            }
        }

        public override void SetGesture(int gesture, float mix) { }

        /// <summary>
        /// Example: a size of 1.4 clamps to 1 before GetPupilSize maps it. On a target without
        /// pupils, the previous sizes are kept.
        /// </summary>
        public override void SetPupil(float size)
        {
            if (!_currentTarget.hasPupils)
            {
                return;
            }

            _pupilSize     = Mathf.Clamp01(size);
            _pupilRealSize = _currentTarget.GetPupilSize(_pupilSize);
        }

        /// <summary>
        /// Rebuilds the pupil slot cache from the target's slot names and then resets the pupil to
        /// the 0.5 midpoint.
        /// </summary>
        private void InitializePupils(bool fromEditor = false)
        {
            if (!_currentTarget)
            {
                return;
            }

            if (!_currentTarget.hasPupils)
            {
                return;
            }

            // FindSlot below needs a valid skeleton, so the skeleton is initialized first if it is
            // not valid.
            InitializeSkeleton();

            _pupils = new Slot[_currentTarget.Pupils.Length];

            for (var i = 0; i < _currentTarget.Pupils.Length; i++)
            {
                _pupils[i] = m_skeleton.skeleton.FindSlot(_currentTarget.Pupils[i]);
            }

            SetPupil(0.5f);
        }

        /// <summary>
        /// Caches one transform constraint for each PupilController name. It also caches the eye
        /// center: a point attachment looked up with EyeCenter as both the slot name and the
        /// attachment name, together with that slot's bone.
        /// </summary>
        private void InitializeLookAt()
        {
            if (!_currentTarget)
            {
                return;
            }

            _lookAtConstraints = new TransformConstraint[_currentTarget.PupilControllers.Length];

            for (var i = 0; i < _currentTarget.PupilControllers.Length; i++)
            {
                _lookAtConstraints[i] = m_skeleton.skeleton.FindTransformConstraint(_currentTarget.PupilControllers[i]);
            }

            _eyeCenter = m_skeleton.skeleton.GetAttachment(_currentTarget.EyeCenter, _currentTarget.EyeCenter) as PointAttachment;
            // The bone is taken only when the slot exists; otherwise _eyeCenterBone keeps its
            // previous value.
            if (m_skeleton.skeleton.FindSlotIndex(_currentTarget.EyeCenter) >= 0)
            {
                _eyeCenterBone = m_skeleton.skeleton.FindSlot(_currentTarget.EyeCenter).Bone;
            }
        }

        /// <summary>
        /// Makes t the only target and the current one, and hooks the same skeleton events as
        /// Start. It does not run Start's target initialization or apply the default lips.
        /// </summary>
        public override void InitializeFromEditor(LipsyncTarget t)
        {
            m_targets      = new[] { t };
            _currentTarget = t;

            m_skeleton.UpdateWorld -= OnSkeletonUpdateWorld;
            m_skeleton.UpdateWorld += OnSkeletonUpdateWorld;

            m_skeleton.UpdateComplete -= OnSkeletonUpdateComplete;
            m_skeleton.UpdateComplete += OnSkeletonUpdateComplete;

            m_skeleton.OnRebuild -= OnSkeletonRebuild;
            m_skeleton.OnRebuild += OnSkeletonRebuild;

            InitializePupils(true);
            InitializeLookAt();
        }

        /// <summary>
        /// A rebuild can replace the skeleton's objects, so pupil slots, look-at constraints and the
        /// eye center are looked up again.
        /// </summary>
        private void OnSkeletonRebuild(SkeletonRenderer skeletonRenderer)
        {
            InitializePupils();
            InitializeLookAt();
        }

        private void OnSkeletonUpdateComplete(ISkeletonAnimation obj)
        {

        }

        /// <summary>
        /// Runs on every skeleton world update. Pupil scales are written first. Then at most one
        /// look source is applied, checked in the order dart, secondary, primary; when none is
        /// valid, the constraints are mixed out.
        /// </summary>
        private void OnSkeletonUpdateWorld(ISkeletonAnimation a)
        {
            if (!_currentTarget) return;

            for (var i = 0; i < _pupils.Length; i++)
            {
                _pupils[i].Bone.ScaleX = _pupilRealSize;
                _pupils[i].Bone.ScaleY = _pupilRealSize;
            }

            if (dartTarget.IsValid)
            {
                // Outside play mode the timeout is not checked, so a dart stays valid until it is
                // reset or a StopLook frame ends it.
                if (Application.isPlaying)
                {
                    // In play mode, an unforced dart expires once lipsync has stopped and
                    // _eyeDartTimeout seconds have passed. For example, with a timeout of 1 and
                    // the last frame sampled at 10.0, it is dropped on the first update at or
                    // after 11.0. The return skips the other sources for this update, so secondary
                    // or primary take over on the next one.
                    if (dartTarget.IsForced == false && _lipsyncActive == false && Time.time - _lastLipsyncTimestamp >= _eyeDartTimeout)
                    {
                        dartTarget.IsValid = false;

                        return;
                    }

                    SetLookTarget(dartTarget);
                }
                else SetLookTarget(dartTarget);

                return;
            }

            if (secondaryTarget.IsValid)
            {
                SetLookTarget(secondaryTarget);
                return;
            }

            if (primaryTarget.IsValid)
            {
                SetLookTarget(primaryTarget);
                return;
            }

            if (_lookMixOn)
            {
                ResetLookMix();
            }
        }

        /// <summary>
        /// Each overload stores the target in the LookData and marks it valid. The update hook
        /// applies it on the next world update unless a dart or a secondary target is valid.
        /// </summary>
        public override void LookPrimary(Transform p)
        {
            primaryTarget.SetTarget(p);
            primaryTarget.IsValid = true;
        }

        public override void LookPrimary(Vector3 p)
        {
            primaryTarget.SetTarget(p);
            primaryTarget.IsValid = true;
        }

        public override void ResetLookPrimary()
        {
            primaryTarget.IsValid = false;
        }

        public override void LookSecondary(Transform p)
        {
            secondaryTarget.SetTarget(p);
            secondaryTarget.IsValid = true;
        }

        public override void LookSecondary(Vector3 p)
        {
            secondaryTarget.SetTarget(p);
            secondaryTarget.IsValid = true;
        }

        public override void ResetLookSecondary()
        {
            secondaryTarget.IsValid = false;
        }

        /// <summary>
        /// Sets an eye-dart offset, which outranks both look targets. With force true, the dart
        /// ignores the post-lipsync timeout and stays until ResetLookDart or ResetLookTargets.
        /// </summary>
        public void LookDart(Vector2 dir, bool force)
        {
            dartTarget.Direction = dir;
            dartTarget.IsValid = true;
            dartTarget.IsForced = force;
        }

        public void ResetLookDart()
        {
            dartTarget.IsValid = false;
            dartTarget.IsForced = false;
        }

        /// <summary>
        /// Clears all three sources and zeroes their Directions. The constraints stay mixed in
        /// until the next update finds nothing valid or ResetLookMix is called.
        /// </summary>
        public void ResetLookTargets()
        {
            dartTarget.IsValid = secondaryTarget.IsValid = primaryTarget.IsValid = false;
            dartTarget.Direction = secondaryTarget.Direction = primaryTarget.Direction = Vector2.zero;
            dartTarget.IsForced = false;
        }

        /// <summary>
        /// Returns playback state to nothing sampled and mixes out the look constraints. With
        /// resetRig, tracks are also cleared, the pupil goes back to 0.5 and the bones return to
        /// the setup pose.
        /// </summary>
        public override void ResetPreview(bool resetRig)
        {
            _currentIndexLips       = -1;
            _currentIndexExpression = -1;
            _currentIndexGestures   = -1;
            _currentIndexEyes       = -1;

            _currentExpressionFrame = null;
            _currentEyeDartFrame    = null;

            ResetLookTargets();
            ResetLookMix();

            if (resetRig)
            {
                m_skeleton.state.ClearTracks();

                SetPupil(.5f);

                m_skeleton.skeleton.SetToSetupPose();
            }
        }

        /// <summary>
        /// Resets the channel indices so the next sample is compared against no earlier frame, and
        /// marks lipsync active, which holds off the eye-dart timeout.
        /// </summary>
        public override void OnStartLipsync(LipsyncedAudio a)
        {
            _currentIndexLips = -1;
            _currentIndexExpression = -1;
            _currentIndexGestures = -1;
            _currentIndexEyes = -1;

            _currentExpressionFrame = null;
            _currentEyeDartFrame = null;

            _lipsyncActive = true;
        }

        /// <summary>
        /// Marks lipsync finished and stamps the time for the eye-dart timeout. It then applies the
        /// last entry of each non-empty list (lips, expression with its pupil size, eye dart), so
        /// the face holds the clip's final pose.
        /// </summary>
        public override void SampleLastFrame(LipsyncedAudio a)
        {
            _lipsyncActive = false;
            _lastLipsyncTimestamp = Time.time;

            if (a.LipList.Count > 0)
            {
                SetLips(a.GetLastLipsByte());
            }

            if (a.ExpressionList.Count > 0)
            {
                _currentExpressionFrame = a.GetLastExpression();
                SetExpression(_currentExpressionFrame.ExpressionID, _currentExpressionFrame.MixDuration);

                SetPupil(_currentExpressionFrame.PupilSize);
            }

            if (a.EyeDartList.Count > 0)
            {
                _currentEyeDartFrame = a.GetLastEyeDart();
                // A StopLook frame ends the dart, and the frame's stored Direction is zeroed as
                // well.
                if (_currentEyeDartFrame.StopLook)
                {
                    _currentEyeDartFrame.Direction = Vector2.zero;

                    dartTarget.IsValid = false;

                    return;
                }

                dartTarget.Direction = _currentEyeDartFrame.Direction;
                dartTarget.IsValid = true;
            }
        }

        /// <summary>
        /// Each channel keeps its own index, so the call order only decides which setter runs first
        /// within one sample.
        /// </summary>
        public override void SampleLipsync(LipsyncedAudio a, float t, bool instant)
        {
            SampleLips(a,t,instant);
            SampleExpression(a,t,instant);

            SampleEyeDart(a,t,instant);
            SampleGestures(a,t,instant);
        }

        public void SampleLips(LipsyncedAudio a, float t, bool instant)
        {
            // In instant mode, -1 is passed instead of the last index; this is the same value a
            // reset leaves. The out argument writes the returned index back to the field.
            if (a.ShouldUpdateLips(t, instant ? -1 : _currentIndexLips, out _currentIndexLips))
            {
                SetLips(a.GetLipsByte(_currentIndexLips));
            }
        }

        /// <summary>
        /// On a new expression frame, the expression is applied and the pupil does one of three
        /// things: it jumps (SetInstant), it is computed directly for t when instant, or a lerp
        /// starts from the current size. Between frames during normal playback, that lerp runs from
        /// _cachedPupilSize to the frame's PupilSize over the frame's span.
        /// </summary>
        public void SampleExpression(LipsyncedAudio a, float t, bool instant)
        {
            if (a.ShouldUpdateExpression(t, instant ? -1 : _currentIndexExpression, out _currentIndexExpression))
            {
                _currentExpressionFrame = a.GetExpression(_currentIndexExpression);

                SetExpression(_currentExpressionFrame.ExpressionID, _currentExpressionFrame.MixDuration);
                if (_currentExpressionFrame.SetInstant)
                {
                    SetPupil(_currentExpressionFrame.PupilSize);
                    return;
                }
                else if (instant)
                {
                    // Instant sampling has no cached start size, so the previous frame's PupilSize
                    // is used, or 0.5 for the first frame.
                    var initPupil = _currentIndexExpression > 0
                        ? a.GetExpression(_currentIndexExpression - 1).PupilSize
                        : .5f;
                    // Frames are converted to seconds. With Frame 30, Length 15 and 30 frames per
                    // second, the span is 1.0 to 1.5 s, and t = 1.25 gives lerp 0.5, halfway to
                    // the frame's PupilSize.
                    var start = (float)_currentExpressionFrame.Frame / a.FramesPerSecond;
                    var end = start + (float)_currentExpressionFrame.Length / a.FramesPerSecond;
                    if (t <= end)
                    {
                        var lerp = Mathf.Clamp01((t - start) / (end - start));
                        SetPupil(Mathf.Lerp(initPupil, _currentExpressionFrame.PupilSize, lerp));
                    }
                    else SetPupil(_currentExpressionFrame.PupilSize);
                }
                else
                {
                    // This is the start value for the lerp in the else-if branch on later samples.
                    _cachedPupilSize = _pupilSize;
                }
            }
            else if (!instant && _currentExpressionFrame != null && _currentExpressionFrame.SetInstant == false)
            {
                // Uses the same span as above. After end, the pupil keeps whatever the last
                // in-span sample set.
                var start = (float)_currentExpressionFrame.Frame / a.FramesPerSecond;
                var end = start + (float)_currentExpressionFrame.Length / a.FramesPerSecond;
                if (t <= end)
                {
                    var lerp = Mathf.Clamp01((t - start) / (end - start));
                    SetPupil(Mathf.Lerp(_cachedPupilSize, _currentExpressionFrame.PupilSize, lerp));
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as SampleExpression, but for the eye-dart direction: StopLook
        /// ends the dart, Length 0 snaps to Direction, and a longer frame interpolates.
        /// </summary>
        public void SampleEyeDart(LipsyncedAudio a, float t, bool instant)
        {
            if (a.ShouldUpdateEyeDart(t, instant ? -1 : _currentIndexEyes, out _currentIndexEyes))
            {
                _currentEyeDartFrame = a.GetEyeDart(_currentIndexEyes);

                if (instant)
                {
                    if (_currentEyeDartFrame.StopLook == false)
                    {
                        if (_currentEyeDartFrame.Length == 0)
                        {
                            dartTarget.Direction = _currentEyeDartFrame.Direction;
                        }
                        else
                        {
                            // When instant, the start direction is the previous frame's Direction,
                            // or zero for the first frame.
                            var prevDir = _currentIndexEyes > 0 ? a.GetEyeDart(_currentIndexEyes - 1).Direction : Vector2.zero;
                            var start = (float)_currentEyeDartFrame.Frame / a.FramesPerSecond;
                            var end = start + (float)_currentEyeDartFrame.Length / a.FramesPerSecond;
                            if (t <= end)
                            {
                                var lerp = Mathf.Clamp01((t - start) / (end - start));
                                dartTarget.Direction = Vector2.Lerp(prevDir, _currentEyeDartFrame.Direction, lerp);
                            }
                            else dartTarget.Direction = _currentEyeDartFrame.Direction;
                        }

                        dartTarget.IsValid = true;
                    }
                    else
                    {
                        _currentEyeDartFrame.Direction = Vector2.zero;
                        dartTarget.IsValid = false;
                    }
                }
                else
                {
                    if (_currentEyeDartFrame.StopLook == true)
                    {
                        _currentEyeDartFrame.Direction = Vector2.zero;

                        dartTarget.IsValid = false;
                    }
                    else if (_currentEyeDartFrame.Length == 0)
                    {
                        dartTarget.Direction = _currentEyeDartFrame.Direction;
                        dartTarget.IsValid = true;
                    }
                    else
                    {
                        // The current direction is captured as the lerp start, and the else-if
                        // branch below moves it toward the frame's Direction on later samples.
                        dartTarget.StartDirection = dartTarget.Direction;
                        dartTarget.IsValid = true;
                    }
                }
            }
            else if (!instant && _currentEyeDartFrame != null && _currentEyeDartFrame.StopLook == false && _currentEyeDartFrame.Length > 0)
            {
                var start = (float)_currentEyeDartFrame.Frame / a.FramesPerSecond;
                var end = start + (float)_currentEyeDartFrame.Length / a.FramesPerSecond;
                if (t <= end)
                {
                    var lerp = Mathf.Clamp01((t - start) / (end - start));
                    // Example: a StartDirection of (0,0), a Direction of (1,0) and a lerp of 0.25
                    // give (0.25,0).
                    dartTarget.Direction = Vector2.Lerp(dartTarget.StartDirection, _currentEyeDartFrame.Direction, lerp);
                }
            }
        }

        public void SampleGestures(LipsyncedAudio a, float t, bool instant)
        {
            if (a.ShouldUpdateGesture(t, instant ? -1 : _currentIndexGestures, out _currentIndexGestures))
            {
                var gesture = a.GetGesture(_currentIndexGestures);

                SetGesture(gesture.GestureID, gesture.MixDuration);
            }
        }

        public override void UpdatePreviewEditor(LipsyncedAudio a, float t, bool instant)
        {
            SampleLips(a, t, instant);
            SampleExpression(a, t, instant);

            SampleEyeDart(a, t, instant);
            SampleGestures(a, t, instant);
        }

        public override void PreviewEyeDart(Vector2 dir)
        {

        }

        /// <summary>
        /// When no target is current, the first entry of m_targets is taken, and the skeleton is
        /// made valid before the lip animation is set.
        /// </summary>
        public override void SetLipsEditor(byte l, bool instant, bool useDefaultTrack = false)
        {
            if (_currentTarget == null)
            {
                _currentTarget = m_targets[0];
            }

            InitializeSkeleton();

            SetLips(l);
        }

        /// <summary>
        /// Acts only when the skeleton is not valid. Outside play mode it also merges the target's
        /// PreviewSkins into one skin named preview and calls DoLateUpdate.
        /// </summary>
        private void InitializeSkeleton()
        {
            if (!m_skeleton.valid)
            {
                m_skeleton.Initialize(false);

                if (!Application.isPlaying)
                {
                    if (_currentTarget)
                    {
                        Skin preview = new Skin("preview");

                        for (var i = 0; i < _currentTarget.PreviewSkins.Length; i++)
                        {
                            var skin = m_skeleton.skeletonDataAsset.GetSkeletonData(true).FindSkin(_currentTarget.PreviewSkins[i]);

                            preview.AddSkin(skin);
                        }

                        m_skeleton.skeleton.SetSkin(preview);
                    }

                    m_skeleton.DoLateUpdate();
                }
            }
        }

        /// <summary>
        /// Steps the animation by an explicit delta and then calls DoLateUpdate.
        /// </summary>
        public override void UpdateLipsyncEditor(float delta, bool instant)
        {
            m_skeleton.Update(delta);
            m_skeleton.DoLateUpdate();
        }

        private void Update()
        {

        }

        /// <summary>
        /// Local data places the look target at an offset of Direction around the eye center;
        /// otherwise the stored world position is aimed at.
        /// </summary>
        private void SetLookTarget(LookData d)
        {
            if (d.IsValid == false) return;

            if (d.localPosition) SetLookTargetLocal(d.Direction);

            else SetLookTargetWorld(d.worldTargetPos);
        }

        private void ResetLookMix()
        {
            for(var i = 0; i < _lookAtConstraints.Length; i++)
            {
                _lookAtConstraints[i].MixX = _lookAtConstraints[i].MixY = 0f;
            }

            _lookMixOn = false;
        }

        /// <summary>
        /// dir, scaled by EyeCenterMultiplier, is added to the eye center attachment's position in
        /// its bone's local space, and the sum is converted to skeleton space. Every constraint
        /// target moves there with full X and Y mix.
        /// </summary>
        private void SetLookTargetLocal(Vector2 dir)
        {
            var eyeCenterPos         = new Vector2(_eyeCenter.X, _eyeCenter.Y);
            var skeletonSpacePosition = _eyeCenterBone.GetSkeletonSpacePosition(eyeCenterPos + (dir * _currentTarget.EyeCenterMultiplier));

            for (var i = 0; i < _lookAtConstraints.Length; i++)
            {
                _lookAtConstraints[i].Target.SetPositionSkeletonSpace(skeletonSpacePosition);
                _lookAtConstraints[i].MixX = _lookAtConstraints[i].MixY = 1f;
            }

            _lookMixOn = true;
        }

        private void SetLookTargetWorld(Vector3 target)
        {
            // The direction to the target is measured from the eye center's world position.
            var worldCenter           = _eyeCenter.GetWorldPosition(_eyeCenterBone, m_skeleton.transform);
            // The start point is the bone's skeleton-space position plus the attachment's local X
            // and Y.
            var skeletonSpacePosition = _eyeCenterBone.GetSkeletonSpacePosition() + new Vector2(_eyeCenter.X, _eyeCenter.Y);
            var dir                   = target - worldCenter;
            // Only negative z is kept, scaled by LookZMultiplier. z counts in the normalization
            // but is then dropped by the Vector2 cast, so depth shortens the offset. Example: dir
            // (3,0,-4) with multiplier 1 normalizes to (0.6,0,-0.8), giving an offset of 0.6 times
            // EyeCenterMultiplier along x; a positive z becomes 0, and the offset is a full unit.
            dir.z                     = Mathf.Min(dir.z, 0f) * _currentTarget.LookZMultiplier;
            skeletonSpacePosition     += (Vector2)dir.normalized * _currentTarget.EyeCenterMultiplier;

            for (var i = 0; i < _lookAtConstraints.Length; i++)
            {
                _lookAtConstraints[i].Target.SetPositionSkeletonSpace(skeletonSpacePosition);
                _lookAtConstraints[i].MixX = _lookAtConstraints[i].MixY = 1f;
            }

            _lookMixOn = true;
        }
    }
}
