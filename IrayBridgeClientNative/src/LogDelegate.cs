/// <summary>
/// Callback signature that takes a raw signed-byte pointer, so it must be declared unsafe, and
/// returns nothing.
/// </summary>
internal unsafe delegate void LogDelegate(sbyte* message);
