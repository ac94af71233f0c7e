namespace Daldarix.Common.Graphics.Interfaces.Asset
{
	/// <summary>
	/// Options an asset importer follows while acquiring assets
	/// </summary>
	public interface IAssetAcquisitionStrategy
	{
	}
}
