namespace Daldarix.Common.Interfaces
{
	/// <summary>
	/// Result type of a task that completes without a value.
	/// </summary>
	internal struct VoidTypeStruct
	{
	}
}
