namespace Daldarix.Importers.FbxImporter
{
  /// <summary>
  /// An animation take of the loaded file, kept by take name.
  /// </summary>
  internal class AnimationInfo
  {
  }
}
