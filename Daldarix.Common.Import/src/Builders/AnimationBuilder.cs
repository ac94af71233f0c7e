/*
 * Turns imported scene animation data into animation data models keyed by animation set name.
 * BuildPositionMatrixAnimations makes one baked model per set of a node's sampled transformation
 * matrix. BuildAnimationSetNameDictionary pools a node's float, bool and integer channels and
 * hands them to AnimationCommonDataModels. That method first regroups every channel's keys by set
 * and key time, then decides per set whether to bake or keep keyframes. The decision compares the
 * densest one-second window of key times with a threshold taken from the import settings' baking
 * mode.
 */
namespace Daldarix.Common.Import.Builders
{
  using Daldarix.Common.Asset.Asset;
  using Daldarix.Common.Base.ExtensionMethods;
  using Daldarix.Common.Base.Types;
  using Daldarix.Common.DataModel.DataModels;
  using Daldarix.Common.DataModel.DataModels.Interfaces;
  using Daldarix.Common.DataModel.ViewModels;
  using Daldarix.Common.Import.Interfaces;
  using Daldarix.Exchange.Common.Interfaces;
  using Daldarix.Exchange.Common.Types.Animatable;
  using Daldarix.Exchange.Common.Types.Animation;
  using Daldarix.Exchange.Scene;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using ANIM = Daldarix.Common.Base.Animation;

  public class AnimationBuilder : IAnimationBuilder
  {
    /// <summary>
    /// One baked model is made per animation set found in the node's matrix sequence dictionary; an
    /// empty dictionary yields an empty result.
    /// </summary>
    public IDictionary<string, IAnimationDataModel> BuildPositionMatrixAnimations(SceneNodeData sceneNodeData,
                                                                                  string animationNameFormatString)
    {
      var propertyDictionaries = new Dictionary<string, IAnimationDataModel>();
      foreach (string animationSetName in sceneNodeData.LocalTransformationData.InheritableTransformationMatrix.AnimationSetNameToMatrixSequenceDictionary.Keys)
      {
        BakedAnimationHandle assetHandle = new()
        {
          SceneNodeId = sceneNodeData.SceneNodeId,
          AnimationSetName = animationSetName
        };

        BakedAnimationDataModel dataModel = new()
        {
          AssetHandle = assetHandle,
          Name = string.Format(animationNameFormatString,
                               animationSetName),
          StartTime = sceneNodeData.LocalTransformationData.InheritableTransformationMatrix.AnimStartTime,
          Duration = (sceneNodeData.LocalTransformationData.InheritableTransformationMatrix.AnimationSetNameToMatrixSequenceDictionary[animationSetName].Count / sceneNodeData.LocalTransformationData.InheritableTransformationMatrix.MatrixSamplesPerSecond)
        };

        propertyDictionaries.Add(animationSetName,
                                 dataModel);
      }
      return propertyDictionaries;
    }
    /// <summary>
    /// Groups the channels into a set, key time and channel set map, then builds a baked model for
    /// each set whose peak key density reaches the threshold and a keyframed model for every other
    /// set.
    /// </summary>
    private static IDictionary<string, IAnimationDataModel> AnimationCommonDataModels(IDictionary<string, IAnimatableDataType> channelIdToAnimatableFloatDictionary,
                                                                                     string animationNameFormatString,
                                                                                     SceneNodeId sceneNodeId,
                                                                                     IImportSettingsViewModel importSettingsViewModel)
    {
      Dictionary<string, IAnimationDataModel> rv = [];

      //  Keyframe map is: Animation set name is mapped to a dictionary of keys.
      // Key is a time.
      //   Each KeyValuePair<float, AnimationKeyframeChannelSet> is the keyframe
      // and its channel data.

      Dictionary<string, IDictionary<float, AnimationKeyframeChannelSet>> animationSetNameToKeyTimeToKeyframeChannelSetDictionary = [];
      // Each channel adds its keys to the shared map, so channels keyed at the same set and time
      // end up in one channel set.
      foreach (string channelId in channelIdToAnimatableFloatDictionary.Keys)
      {
        UpdateAnimationSetNameToKeyTimeToKeyframeChannelSetDataModelDictionaryDictionary(channelId,
                                                                                         channelIdToAnimatableFloatDictionary[channelId],
                                                                                         animationSetNameToKeyTimeToKeyframeChannelSetDictionary);
      }

      float keyframeDensityThreshold = GetKeyDensityThreshold(importSettingsViewModel);
      foreach (string animationSetName in animationSetNameToKeyTimeToKeyframeChannelSetDictionary.Keys)
      {
        // Density is an int compared with a float threshold: a threshold of 0 bakes every set, and
        // float.MaxValue bakes none.
        if (GetPeakKeyDensity([.. animationSetNameToKeyTimeToKeyframeChannelSetDictionary[animationSetName].Keys]) >= keyframeDensityThreshold)
        {
          float minimumKeyTime = float.MaxValue;
          float maximumKeyTime = float.MinValue;

          // The baked span runs from the earliest to the latest key time, so keys at 2, 3.5 and 7
          // give start 2 and duration 5.
          foreach (var key in animationSetNameToKeyTimeToKeyframeChannelSetDictionary[animationSetName].Keys)
          {
            minimumKeyTime = Math.Min(minimumKeyTime,
                                      key);
            maximumKeyTime = Math.Max(maximumKeyTime,
                                      key);
          }

          BakedAnimationDataModel dataModel = new()
          {
            Name = string.Format(animationNameFormatString,
                                 animationSetName),
            StartTime = minimumKeyTime,
            Duration = maximumKeyTime - minimumKeyTime,
            AssetHandle = new BakedAnimationHandle()
            {
              SceneNodeId = sceneNodeId,
              AnimationSetName = animationSetName
            }
          };

          rv.Add(animationSetName,
                 dataModel);
        }
        else
        {
          KeyframedAnimationDataModel dataModel = new()
          {
            Name = string.Format(animationNameFormatString,
                                 animationSetName)
          };

          int keyCounter = 0;
          // Keyframes are added in the inner dictionary's enumeration order and numbered from 1,
          // giving names like "Key 1 in" followed by the model name.
          foreach (float key in animationSetNameToKeyTimeToKeyframeChannelSetDictionary[animationSetName].Keys)
          {
            AnimationKeyframeDataModel keyframeDataModel = new();
            AnimationKeyframeChannelSet keyframeChannelSetDataModel = new();

            keyframeDataModel.ChannelData = keyframeChannelSetDataModel;
            keyframeDataModel.Name = string.Format("Key {0} in {1}",
                                                   ++keyCounter,
                                                   dataModel.Name);
            keyframeDataModel.Time = key;
            keyframeDataModel.ChannelData = animationSetNameToKeyTimeToKeyframeChannelSetDictionary[animationSetName][key];

            dataModel.AddAnimationKeyframe(keyframeDataModel);
          }
          rv.Add(animationSetName,
                 dataModel);
        }
      }
      return rv;
    }
    /// <summary>
    /// Gathers the float, bool and integer channels into one map and runs it through the builder
    /// once, giving one model per animation set name.
    /// </summary>
    public IDictionary<string, IAnimationDataModel> BuildAnimationSetNameDictionary(AnimatablePropertyDictionaries propertyDictionaries,
                                                                                   string animationNameFormatString,
                                                                                   SceneNodeId sceneNodeId,
                                                                                   IImportSettingsViewModel importSettingsViewModel)
    {
      // Starts empty and receives the whole result of a single AnimationCommonDataModels call
      // through Merge.
      var animationSetNameToIAnimationDataModelDictionary = new Dictionary<string, IAnimationDataModel>();

      Func<KeyValuePair<string, AnimatableFloat>,string> KeyValuePairAnimatableFloatToStringKeySelector = (KeyValuePair<string, AnimatableFloat> kvp) => { return kvp.Key; };
      Func<KeyValuePair<string, AnimatableFloat>,IAnimatableDataType> KeyValuePairAnimatableFloatToAnimatableValueSelector = (KeyValuePair<string, AnimatableFloat> kvp) => { return kvp.Value; };
      Dictionary<string, IAnimatableDataType> channelIdToAnimatableDictionary = propertyDictionaries.ChannelIdToFloat.ToDictionary(KeyValuePairAnimatableFloatToStringKeySelector, KeyValuePairAnimatableFloatToAnimatableValueSelector);

      Func<KeyValuePair<string, AnimatableBool>, string> KeyValuePairAnimatableBoolToStringKeySelector = (KeyValuePair<string, AnimatableBool> kvp) => { return kvp.Key; };
      Func<KeyValuePair<string, AnimatableBool>, IAnimatableDataType> KeyValuePairAnimatableBoolToAnimatableValueSelector = (KeyValuePair<string, AnimatableBool> kvp) => { return kvp.Value; };
      // Bool channels are written with the indexer, so a bool channel whose id matches a float
      // channel replaces it.
      foreach (KeyValuePair<string, AnimatableBool> kvp in propertyDictionaries.ChannelIdToBool)
      {
        channelIdToAnimatableDictionary[KeyValuePairAnimatableBoolToStringKeySelector(kvp)] = KeyValuePairAnimatableBoolToAnimatableValueSelector(kvp);
      }

      Func<KeyValuePair<string, AnimatableInteger>, string> KeyValuePairAnimatableIntegerToStringKeySelector = (KeyValuePair<string, AnimatableInteger> kvp) => { return kvp.Key; };
      Func<KeyValuePair<string, AnimatableInteger>, IAnimatableDataType> KeyValuePairAnimatableIntegerToAnimatableValueSelector = (KeyValuePair<string, AnimatableInteger> kvp) => { return kvp.Value; };
      // Integer channels go in last and replace any float or bool channel with the same id.
      foreach (KeyValuePair<string, AnimatableInteger> kvp in propertyDictionaries.ChannelIdToInteger)
      {
        channelIdToAnimatableDictionary[KeyValuePairAnimatableIntegerToStringKeySelector(kvp)] = KeyValuePairAnimatableIntegerToAnimatableValueSelector(kvp);
      }
      animationSetNameToIAnimationDataModelDictionary.Merge(AnimationCommonDataModels(channelIdToAnimatableDictionary, animationNameFormatString, sceneNodeId, importSettingsViewModel));

      return animationSetNameToIAnimationDataModelDictionary;
    }
    /// <summary>
    /// Slides a one-second window, open at its upper end, from each sorted key time and returns the
    /// largest number of keys inside any window. For keys 0, 0.5, 0.9 and 2.0 the window from 0
    /// holds 3 keys, from 0.5 holds 2 and from 0.9 holds 1, so the result is 3. An empty list, or
    /// one whose keys span one second or less, gives 0.
    /// </summary>
    private static int GetPeakKeyDensity(List<float> keyTimes)
    {
      if (keyTimes.Count == 0)
      {
        return 0;
      }

      // Sorting happens in place on the caller's list, which is why callers pass a fresh copy of
      // the keys.
      keyTimes.Sort();

      int rv = 0;

      float currentMinimum = keyTimes[0];
      float maximumMaximum = keyTimes[keyTimes.Count - 1];
      int currentIndex = 0;

      // Windows start only while a later key lies beyond the window's end, so the inner loop
      // always meets a key that stops it.
      while (currentMinimum < (maximumMaximum - 1.0f))
      {
        float working = currentMinimum;
        int workingIndex = currentIndex;
        int count = 0;
        while (working < (currentMinimum + 1.0f))
        {
          ++count;
          working = keyTimes[++workingIndex];
        }
        rv = Math.Max(val1: rv, val2: count);
        currentMinimum = keyTimes[++currentIndex];
      }
      return rv;
    }
    /// <summary>
    /// Maps the baking mode to a density threshold: 0 for baking all animations, the configured
    /// KeyDensityThreshold for baking past that threshold, and float.MaxValue for any other mode.
    /// </summary>
    private static float GetKeyDensityThreshold(IImportSettingsViewModel importSettingsViewModel)
    {
      if (importSettingsViewModel.AnimationBakingMode.Equals(AnimationBakingModes.BakeAllAnimations))
      {
        return 0.0f;
      }

      if (importSettingsViewModel.AnimationBakingMode.Equals(AnimationBakingModes.BakeAllAnimationsExceedingKeyDensityThreshold))
      {
        return importSettingsViewModel.KeyDensityThreshold;
      }

      return float.MaxValue;
    }

    /// <summary>
    /// Adds one channel's keys to the shared set, key time and channel set map, creating the inner
    /// dictionary and channel sets on first use. An attribute without animation data leaves the map
    /// unchanged.
    /// </summary>
    public static void UpdateAnimationSetNameToKeyTimeToKeyframeChannelSetDataModelDictionaryDictionary(string channelId,
                                                                                                        IAnimatableDataType attribute,
                                                                                                        IDictionary<string, IDictionary<float, AnimationKeyframeChannelSet>> animationSetNameToKeyTimeToKeyframeNodeDictionaryDictionary)
    {
      if (!attribute.ContainsAnimationData) { return; }

      foreach (string animSetName in attribute.AnimationSetNameToAnimationCurveDataDictionary.Keys)
      {
        if (!animationSetNameToKeyTimeToKeyframeNodeDictionaryDictionary.ContainsKey(animSetName))
        {
          animationSetNameToKeyTimeToKeyframeNodeDictionaryDictionary.Add(animSetName, new Dictionary<float, AnimationKeyframeChannelSet>());
        }

        IDictionary<float, AnimationKeyframeChannelSet> keyTimeToKeyframeNodeDictionary = animationSetNameToKeyTimeToKeyframeNodeDictionaryDictionary[animSetName];

        foreach (AnimationKeyData animKeyData in attribute.AnimationSetNameToAnimationCurveDataDictionary[animSetName].Keys)
        {
          // Keys are matched by exact float time, so times that differ only slightly get separate
          // channel sets.
          if (!keyTimeToKeyframeNodeDictionary.ContainsKey(animKeyData.Time))
          {
            keyTimeToKeyframeNodeDictionary.Add(animKeyData.Time, new AnimationKeyframeChannelSet());
          }

          AnimationKeyframeChannel keyframeChannelData = new()
          {
            Value = animKeyData.Value
          };

          AnimationKeyframeCurveParameters curveParameters = new()
          {
            TangentRuleOut = ConvertInterpolationType(animKeyData.InterpolationType),
            TangentIn = animKeyData.SlopeIn,
            TangentOut = animKeyData.SlopeOut,
            TensionIn = animKeyData.WeightIn,
            TensionOut = animKeyData.WeightOut,
            EaseIn = animKeyData.VelocityIn,
            EaseOut = animKeyData.VelocityOut
          };

          keyframeChannelData.CurveParameters = curveParameters;

          // The channel is registered under its channel id on the channel set for that key time.
          keyTimeToKeyframeNodeDictionary[animKeyData.Time].RegisterChannelData(channelId,
                                                                                keyframeChannelData);
        }
      }
    }
    /// <summary>
    /// Infer becomes Smooth; Fixed, Weighted and any other interpolation type become Fixed.
    /// </summary>
    private static ANIM.AnimationKeyframeTangentRule ConvertInterpolationType(AnimationKeyData.CurveInterpolationType curveInterpolationType)
    {
      if (curveInterpolationType == AnimationKeyData.CurveInterpolationType.Fixed)
      {
        return ANIM.AnimationKeyframeTangentRule.Fixed;
      }
      else if (curveInterpolationType == AnimationKeyData.CurveInterpolationType.Weighted)
      {
        return ANIM.AnimationKeyframeTangentRule.Fixed;
      }
      else if (curveInterpolationType == AnimationKeyData.CurveInterpolationType.Infer)
      {
        return ANIM.AnimationKeyframeTangentRule.Smooth;
      }

      return ANIM.AnimationKeyframeTangentRule.Fixed;
    }
  }
}
