// Stand-in for the system start of the native Spatial InterOp SDK (not to be had): no licence is held here, so it refuses initialisation.
internal static unsafe class SPAIopCGMSystem
{
	public const int IopSuccess = 0;

	/// <summary>
	/// The status returned for a licence key that is refused.
	/// </summary>
	public const int IopLicenseRefused = 1;

	/// <summary>
	/// Refuses every key: there is no Spatial InterOp licence to check it against.
	/// </summary>
	public static int Initialize(sbyte* licenseKey, bool option)
	{
		return IopLicenseRefused;
	}

	public static void Finalize()
	{
	}
}
