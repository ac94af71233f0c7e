/*
 * Evaluates keyframed animation at any time using per-channel cubic Hermite evaluators for scalar
 * channels and cubic quaternion evaluators for combined rotations. Each evaluator is paired with a
 * time-overlay spline that reshapes time to apply ease in and ease out. Subclasses fill the
 * evaluators through ResetData and then AddKeyframeData, called once per keyframe in ascending
 * time order, and they set MinTime, MaxTime and LoopMethod. ComputeChannelSetAtTime remaps the
 * time through LoopMapper, evaluates every channel into a KeyframeAnimationPose, and both Pose and
 * GetPositionAtTime hand that pose to ChannelSetApplicator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Animation;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;

namespace Daldarix.Common.Animation.AnimationCore.Posers
{
    /// <summary>
    /// A poser which uses the loop mode and spline evaluators contained within to compute results.
    /// This class exists in order to modularize the time-dependent interpolation from the construction of the spline evaluators, 
    /// which varies depending on the type of animation data being used. Please see the KeyframedAnimationPoser for more information.
    /// </summary>
    public class KeyframePlaybackAnimationPoser : IKeyframedPoser
    {
        public KeyframePlaybackAnimationPoser()
        {
            _channelIdToSplineEvaluatorDictionary = new Dictionary<string, CubicHermiteSplineEvaluator>();
            _channelIdToTimeOverlaySplineEvaluatorDictionary = new Dictionary<string, CubicHermiteSplineEvaluator>();
            _channelIdToQuaternionEvaluatorDictionary = new Dictionary<string, CubicQuaternionSplineEvaluator>();
        }

        private readonly Dictionary<string, CubicHermiteSplineEvaluator> _channelIdToSplineEvaluatorDictionary;
        /// <summary>
        /// One time-remapping spline per channel id, shared by scalar ids and "-Quaternion" ids.
        /// ComputeChannelSetAtTime looks up this dictionary for every key of the other two, so any
        /// id added there must also be added here, which AddKeyframeData does.
        /// </summary>
        private readonly Dictionary<string, CubicHermiteSplineEvaluator> _channelIdToTimeOverlaySplineEvaluatorDictionary;
        private readonly Dictionary<string, CubicQuaternionSplineEvaluator> _channelIdToQuaternionEvaluatorDictionary;
        /// <summary>
        /// The animation range and loop mode passed to LoopMapper. They stay zero and default until
        /// a subclass sets them.
        /// </summary>
        private float _minTime;
        private float _maxTime;
        private AnimationLoopingEnum _loopMethod;
        protected Dictionary<string, CubicHermiteSplineEvaluator> ChannelIdToSplineEvaluatorDictionary
        {
            get { return _channelIdToSplineEvaluatorDictionary; }
        }
        protected Dictionary<string, CubicHermiteSplineEvaluator> ChannelIdToTimeOverlaySplineEvaluatorDictionary
        {
            get { return _channelIdToTimeOverlaySplineEvaluatorDictionary; }
        }
        protected Dictionary<string, CubicQuaternionSplineEvaluator> ChannelIdToQuaternionEvaluatorDictionary
        {
            get { return _channelIdToQuaternionEvaluatorDictionary; }
        }

        protected float MinTime
        {
            get { return _minTime; }
            set { _minTime = value; }
        }
        protected float MaxTime
        {
            get { return _maxTime; }
            set { _maxTime = value; }
        }
        protected AnimationLoopingEnum LoopMethod
        {
            get { return _loopMethod; }
            set { _loopMethod = value; }
        }

        /// <summary>
        /// Times passed to AddKeyframeData, in call order. GetSegmentIndex relies on them being
        /// ascending.
        /// </summary>
        private readonly List<float> keyframeTimes = new List<float>();


        /// <summary>
        /// Pose the datamodels for a given time.
        /// </summary>
        /// <param name="animationTierAnimatedDataModel">A datamodel, which should be under animation tier influence, to which the keyframe channel data should be posed.</param>
        /// <param name="documentTierAnimatedDataModel">A datamodel, which remains at the document tier.</param>
        public void Pose(IBaseDataModel animationTierAnimatedDataModel, IBaseDataModel documentTierAnimatedDataModel, IChanger changer, IPositionChanger posChanger, float time)
        {
            // Only the animation-tier model and the changer are used here; the document-tier model
            // and posChanger are not read.
            var channelSet = this.ComputeChannelSetAtTime(time);

            ChannelSetApplicator.ApplyChannelSetToDataModel(animationTierAnimatedDataModel, changer, channelSet);
        }

        public bool GetPositionAtTime(IBaseDataModel documentTierAnimatedDataModel, float time, out Matrix34 position, out Matrix34 target)
        {
            // Computes the full pose, then extracts position and target relative to the
            // document-tier model. The return value reports whether the channels held position
            // data.
            var channelSet = this.ComputeChannelSetAtTime(time);

            return ChannelSetApplicator.GetChannelSetPositionData(documentTierAnimatedDataModel, channelSet, out position, out target);
        }

        public virtual IAnimationKeyframeChannelData ComputeChannelSetAtTime(float time)
        {
            int cycleOffsets = 0;
            // After this call, time lies within the animation range. cycleOffsets counts the whole
            // cycles removed, and only LoopWithOffset sets it to a value other than zero.
            time = LoopMapper.RemapTimeForLooping(time, this._minTime, this._maxTime, this._loopMethod, out cycleOffsets);

            var poseData = new KeyframeAnimationPose();

            foreach (var channelId in _channelIdToSplineEvaluatorDictionary.Keys)
            {
                var splineEvaluator = _channelIdToSplineEvaluatorDictionary[channelId];
                var timeOverlayEvaluator = _channelIdToTimeOverlaySplineEvaluatorDictionary[channelId];
                // Each spline is clamped to its own range, which can be narrower than the
                // animation range when a channel is missing from some keyframes.
                var timeForSpline = MathHelpers.Clamp(time, splineEvaluator.MinTime, splineEvaluator.MaxTime);
                // Overlay control points map each keytime to itself, so remapped time equals input
                // time at keys, and the ease tangents (1 - EaseIn, 1 - EaseOut) bend it in
                // between. A single point gives no curve, so remapping is skipped.
                if (timeOverlayEvaluator.ControlPointCount > 1)
                {
                    timeForSpline = timeOverlayEvaluator.GetValueAtTime(timeForSpline);
                }
                var valueAtTime = splineEvaluator.GetValueAtTime(timeForSpline);

                if (cycleOffsets != 0)
                {
                    // Adds the net change of one cycle for each cycle removed, so the motion keeps
                    // accumulating instead of snapping back. For example, a channel going from 0
                    // at MinTime to 10 at MaxTime, evaluated two cycles later, gets cycleOffsets 2
                    // and +20 added.
                    valueAtTime += (splineEvaluator.GetValueAtTime(splineEvaluator.MaxTime) - splineEvaluator.GetValueAtTime(splineEvaluator.MinTime)) * cycleOffsets;
                }

                poseData.SetChannelValue(channelId, valueAtTime);
            }

            // Quaternion channels get the same clamping and time remapping but never a cycle
            // offset, so LoopWithOffset repeats rotations without accumulating them.
            foreach (var channelId in _channelIdToQuaternionEvaluatorDictionary.Keys)
            {
                var quatEvaluator = _channelIdToQuaternionEvaluatorDictionary[channelId];
                var timeOverlayEvaluator = _channelIdToTimeOverlaySplineEvaluatorDictionary[channelId];
                var timeForSpline = MathHelpers.Clamp(time, quatEvaluator.MinTime, quatEvaluator.MaxTime);
                if (timeOverlayEvaluator.ControlPointCount > 1)
                {
                    timeForSpline = timeOverlayEvaluator.GetValueAtTime(timeForSpline);
                }
                var valueAtTime = quatEvaluator.GetValueAtTime(timeForSpline);
                poseData.SetChannelQuaternion(channelId, valueAtTime);
            }

            return poseData;
        }

        /// <summary>
        /// Returns the index of the segment that starts at the keytime before the first keytime
        /// greater than time. With times [0, 1, 3], a time of 0.5 gives 0, 2 gives 1, and -5 gives
        /// 0. A time of 3 or more gives -1, as does any time when fewer than two keytimes are
        /// stored.
        /// </summary>
        public int GetSegmentIndex(float time)
        {
            for (var i = 1; i < keyframeTimes.Count; i++)
            {
                var keytime = keyframeTimes[i];
                if (time < keytime)
                {
                    return i - 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Clears keytimes and all evaluators. MinTime, MaxTime and LoopMethod are left as they
        /// are.
        /// </summary>
        protected void ResetData()
        {
            this.keyframeTimes.Clear();
            this._channelIdToSplineEvaluatorDictionary.Clear();
            this._channelIdToQuaternionEvaluatorDictionary.Clear();
            this._channelIdToTimeOverlaySplineEvaluatorDictionary.Clear();
        }

        /// <summary>
        /// Adds one control point per channel of channelSet at keytime. The neighbouring keyframes
        /// may be null, and their times are used only to derive tangents and continuity. If a
        /// channel already has a point at keytime, nothing is added for it, so the first call for a
        /// given time wins.
        /// </summary>
        protected void AddKeyframeData(IAnimationKeyframeChannelSet channelSet, float keytime,
            IAnimationKeyframeChannelSet prevKeyframe, float prevKeytime,
            IAnimationKeyframeChannelSet nextKeyframe, float nextKeytime, bool rotationsAsQuats)
        {
            var keytimeIsDifferentThanPrevKeytime = false;
            var channelIds = channelSet.GetChannelIds();
            foreach (var channelId in channelIds)
            {
                // In quaternion mode, every id containing "Rotate" stays out of the scalar
                // splines. The X/Y/Z triples are combined into one quaternion channel below.
                if (rotationsAsQuats && channelId.Contains("Rotate"))
                {
                    continue;
                }

                // Evaluators are created the first time a channel id appears, so a channel may
                // start at a later keyframe than others.
                if (!_channelIdToSplineEvaluatorDictionary.ContainsKey(channelId)) _channelIdToSplineEvaluatorDictionary.Add(channelId, new CubicHermiteSplineEvaluator());
                if (!_channelIdToTimeOverlaySplineEvaluatorDictionary.ContainsKey(channelId)) _channelIdToTimeOverlaySplineEvaluatorDictionary.Add(channelId, new CubicHermiteSplineEvaluator());
                var channel = channelSet.GetChannelData(channelId);

                IAnimationKeyframeChannel prevChannel = null;
                IAnimationKeyframeChannel nextChannel = null;
                if (prevKeyframe != null)
                {
                    if (prevKeyframe.ContainsChannelData(channelId))
                    {
                        prevChannel = prevKeyframe.GetChannelData(channelId);
                    }
                }
                if (nextKeyframe != null)
                {
                    if (nextKeyframe.ContainsChannelData(channelId))
                    {
                        nextChannel = nextKeyframe.GetChannelData(channelId);
                    }
                }

                //Force continuity here if there is a value.
                float prevValue = channel.Value; 
                // The previous keyframe was usually added by an earlier call, and its stored point
                // is preferred over the raw channel. If neither exists, prevValue equals the
                // current value, which gives a zero Linear in-slope.
                if (_channelIdToSplineEvaluatorDictionary[channelId].ContainsControlPointAtTime(prevKeytime))
                {
                    prevValue = _channelIdToSplineEvaluatorDictionary[channelId].GetValueAtTime(prevKeytime);
                }
                else if(prevChannel != null)
                {
                    prevValue = prevChannel.Value;
                }

                float currentValue = channel.Value; 
                // A missing next channel makes nextValue equal the current value, so differences
                // toward it are zero.
                float nextValue = channel.Value;
                if (nextChannel != null)
                {
                    nextValue = nextChannel.Value;
                }

                float tangentIn, tangentOut;
                ComputeTangents(channel, keytime, currentValue, prevChannel, prevKeytime, prevValue, nextChannel, nextKeytime, nextValue,
                                out tangentIn, out tangentOut);
                if (!_channelIdToSplineEvaluatorDictionary[channelId].ContainsControlPointAtTime(keytime))
                {
                    // The jump flag for this control point comes only from TangentRuleOut being
                    // Jump, because keytimeIsDifferentThanPrevKeytime is false here.
                    this._channelIdToSplineEvaluatorDictionary[channelId].AddControlPoint(keytime,
                                                                                          currentValue, tangentIn,
                                                                                          tangentOut,
                                                                                          channel.CurveParameters.TangentRuleOut == AnimationKeyframeTangentRule.Jump || keytimeIsDifferentThanPrevKeytime);

                    //Add the default control points for the time remapping curve.
                    this._channelIdToTimeOverlaySplineEvaluatorDictionary[channelId].AddControlPoint(keytime, keytime,
                                                                                                     1 - channel.CurveParameters.EaseIn,
                                                                                                     1 - channel.CurveParameters.EaseOut, false);
                }
            }

            if (rotationsAsQuats)
            {
                // Object names come from ids ending in "RotateX", with the 8-character "-RotateX"
                // suffix removed. For example, "Arm-RotateX" yields the channel "Arm-Quaternion".
                // The matching RotateY and RotateZ ids are read from the same set.
                foreach (var objectName in channelIds.Where(c => c.EndsWith("RotateX")).Select(c => c.Substring(0, c.Length - "-RotateX".Length)).ToList())
                {
                    //Add the rotation in quaternion format.
                    if (!_channelIdToQuaternionEvaluatorDictionary.ContainsKey(objectName + "-Quaternion")) _channelIdToQuaternionEvaluatorDictionary.Add(objectName + "-Quaternion", new CubicQuaternionSplineEvaluator());
                    if (!_channelIdToTimeOverlaySplineEvaluatorDictionary.ContainsKey(objectName + "-Quaternion")) _channelIdToTimeOverlaySplineEvaluatorDictionary.Add(objectName + "-Quaternion", new CubicHermiteSplineEvaluator());
                    var channelX = channelSet.GetChannelData(objectName + "-RotateX");
                    var channelY = channelSet.GetChannelData(objectName + "-RotateY");
                    var channelZ = channelSet.GetChannelData(objectName + "-RotateZ");

                    // The angles are passed in Z, X, Y order, matching the parameter order of
                    // RotationChannelsToQuaternion.
                    var quatCurrent = RotationChannelsToQuaternion(channelZ, channelX, channelY);

                    IAnimationKeyframeChannel prevChannelX = null;
                    IAnimationKeyframeChannel prevChannelY = null;
                    IAnimationKeyframeChannel prevChannelZ = null;
                    IAnimationKeyframeChannel nextChannelX = null;
                    IAnimationKeyframeChannel nextChannelY = null;
                    IAnimationKeyframeChannel nextChannelZ = null;
                    if (prevKeyframe != null)
                    {
                        // The presence of the RotateX channel alone decides whether all three
                        // previous rotation channels are fetched.
                        if (prevKeyframe.ContainsChannelData(objectName + "-RotateX"))
                        {
                            prevChannelX = prevKeyframe.GetChannelData(objectName + "-RotateX");
                            prevChannelY = prevKeyframe.GetChannelData(objectName + "-RotateY");
                            prevChannelZ = prevKeyframe.GetChannelData(objectName + "-RotateZ");
                        }
                    }
                    if (nextKeyframe != null)
                    {
                        if (nextKeyframe.ContainsChannelData(objectName + "-RotateX"))
                        {
                            nextChannelX = nextKeyframe.GetChannelData(objectName + "-RotateX");
                            nextChannelY = nextKeyframe.GetChannelData(objectName + "-RotateY");
                            nextChannelZ = nextKeyframe.GetChannelData(objectName + "-RotateZ");
                        }
                    }

                    //Force continuity here if there is a value.
                    var quatPrev = quatCurrent;
                    // The same continuity rule as for scalars applies: a stored quaternion at
                    // prevKeytime wins over one rebuilt from the previous keyframe's angles.
                    if (_channelIdToQuaternionEvaluatorDictionary[objectName + "-Quaternion"].ContainsControlPointAtTime(prevKeytime))
                    {
                        quatPrev = _channelIdToQuaternionEvaluatorDictionary[objectName + "-Quaternion"].GetValueAtTime(prevKeytime);
                    }
                    else if (prevChannelX != null && prevChannelY != null && prevChannelZ != null)
                    {
                        quatPrev = RotationChannelsToQuaternion(prevChannelZ, prevChannelX, prevChannelY);
                    }

                    var quatNext = quatCurrent;
                    if (nextChannelX != null && nextChannelY != null && nextChannelZ != null)
                    {
                        quatNext = RotationChannelsToQuaternion(nextChannelZ, nextChannelX, nextChannelY);
                    }

                    // Squad tangents are built from both neighbours, with the neighbour order
                    // reversed for the second one. A missing neighbour was replaced by quatCurrent
                    // above.
                    var quatIn = Quaternion.ComputeCubicSquadTangent(quatPrev, quatCurrent, quatNext);
                    var quatOut = Quaternion.ComputeCubicSquadTangent(quatNext, quatCurrent, quatPrev);
                    if (!_channelIdToQuaternionEvaluatorDictionary[objectName + "-Quaternion"].ContainsControlPointAtTime(keytime))
                    {
                        // The jump flag and the ease values for the whole quaternion channel are
                        // read from the RotateX channel's curve parameters only.
                        _channelIdToQuaternionEvaluatorDictionary[objectName + "-Quaternion"].AddControlPoint(keytime, quatCurrent,
                                                                                                                  quatOut,
                                                                                                                  quatIn,
                                                                                                                  channelX.CurveParameters.TangentRuleOut == AnimationKeyframeTangentRule.Jump || keytimeIsDifferentThanPrevKeytime);

                        //Add the default control points for the time remapping curve.
                        this._channelIdToTimeOverlaySplineEvaluatorDictionary[objectName + "-Quaternion"].AddControlPoint(keytime, keytime,
                                                                                                         1 - channelX.CurveParameters.EaseIn,
                                                                                                         1 - channelX.CurveParameters.EaseOut, false);
                    }
                }
            }

            // The keytime is appended even when every channel already had a point there, so
            // repeated times appear repeatedly.
            keyframeTimes.Add(keytime);
        }

        private Quaternion RotationChannelsToQuaternion(IAnimationKeyframeChannel channelRz,
            IAnimationKeyframeChannel channelRx, IAnimationKeyframeChannel channelRy)
        {
            // Builds a transform at the origin with unit scale from the three angles and converts
            // its rotation to a quaternion.
            return new Quaternion(Matrix34.Compose(Float3.Origin, new Float3(1,1,1), channelRz.Value, channelRx.Value, channelRy.Value)); 
        }


        /// <summary>
        /// Fixed keeps the stored tangents, while Jump and Flat zero them. Linear uses the slope to
        /// the neighbour, and Smooth uses the slope across both neighbours scaled by (1 - tension).
        /// For example, prev 0 at t=0 and next 10 at t=2 with tension 0.5 give 0.5 * 10 / 2 = 2.5.
        /// Equal keytimes make the float division yield infinity or NaN.
        /// </summary>
        private static void ComputeTangents(
            IAnimationKeyframeChannel current, float currentKeyTime, float currentValue,
            IAnimationKeyframeChannel prev, float prevKeyTime, float prevValue,
            IAnimationKeyframeChannel next, float nextKeyTime, float nextValue,
            out float tangentIn, out float tangentOut)
        {
            tangentIn = current.CurveParameters.TangentIn;
            tangentOut = current.CurveParameters.TangentOut;
            var inTangentRule = current.CurveParameters.TangentRuleIn;
            switch(inTangentRule)
            {
                case AnimationKeyframeTangentRule.Linear:
                    // A Linear in-tangent with no previous channel becomes 0. A Linear out-tangent
                    // with no next channel instead keeps the stored TangentOut.
                    if (prev != null) tangentIn = (currentValue - prevValue) / (currentKeyTime - prevKeyTime);
                    else tangentIn = 0;
                    break;
                case AnimationKeyframeTangentRule.Smooth:
                    if (prev != null && next != null) tangentIn = (1 - current.CurveParameters.TensionIn) * (nextValue - prevValue) / (nextKeyTime - prevKeyTime);
                    else if (prev != null) tangentIn = (1 - current.CurveParameters.TensionIn) * (currentValue - prevValue) / (currentKeyTime - prevKeyTime);
                    else tangentIn = 0;
                    break;
                case AnimationKeyframeTangentRule.Fixed:
                    break;
                case AnimationKeyframeTangentRule.Jump:
                case AnimationKeyframeTangentRule.Flat:
                    tangentIn = 0;
                    break;
                default:
                    // Any tangent rule other than the five handled throws.
                    throw new ArgumentOutOfRangeException();
            }

            var outTangentRule = current.CurveParameters.TangentRuleOut;
            switch (outTangentRule)
            {
                case AnimationKeyframeTangentRule.Linear:
                    if (next != null) tangentOut = (nextValue - currentValue) / (nextKeyTime - currentKeyTime);
                    break;
                case AnimationKeyframeTangentRule.Smooth:
                    if (prev != null && next != null) tangentOut = (1 - current.CurveParameters.TensionOut) * (nextValue - prevValue) / (nextKeyTime - prevKeyTime);
                    else if (next != null) tangentOut = (1 - current.CurveParameters.TensionOut) * (nextValue - currentValue) / (nextKeyTime - currentKeyTime);
                    break;
                case AnimationKeyframeTangentRule.Fixed:
                    break;
                case AnimationKeyframeTangentRule.Jump:
                case AnimationKeyframeTangentRule.Flat:
                    tangentOut = 0;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
