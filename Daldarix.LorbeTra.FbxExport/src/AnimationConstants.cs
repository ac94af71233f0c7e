namespace Daldarix.LorbeTra.FbxExport
{
    /// <summary>
    /// The channel ids of a node's animated local transformation: prefix "Local" and the suffixes
    /// of a transform's nine channels.
    /// </summary>
    internal static class AnimationConstants
    {
        public const string TranslationChannelLocalXPathName = "Local-TranslateX";
        public const string TranslationChannelLocalYPathName = "Local-TranslateY";
        public const string TranslationChannelLocalZPathName = "Local-TranslateZ";
        public const string RotationChannelLocalXPathName = "Local-RotateX";
        public const string RotationChannelLocalYPathName = "Local-RotateY";
        public const string RotationChannelLocalZPathName = "Local-RotateZ";
        public const string ScalingChannelLocalXPathName = "Local-ScaleX";
        public const string ScalingChannelLocalYPathName = "Local-ScaleY";
        public const string ScalingChannelLocalZPathName = "Local-ScaleZ";
    }
}
