// Stand-in for the Spatial InterOp licence key the importer is built with (a generated key, absent): it holds no key.
internal static unsafe class DLSKey
{
	public static sbyte* GeneratedKey => null;
}
