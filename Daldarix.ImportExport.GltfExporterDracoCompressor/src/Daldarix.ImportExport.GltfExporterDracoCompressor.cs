/*
 * Builds a configured native mesh encoder and releases native byte buffers. InitializeEncoder
 * allocates the encoder's memory and constructs it, stores the pointer in the caller's slot, then
 * applies per-attribute quantization and speed settings.
 */
using System.Runtime.CompilerServices;
using System.Security;

internal static partial class Module1
{
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetSpeedOptions(draco.Encoder* encoder, int encodingSpeed, int decodingSpeed);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetAttributeQuantization(draco.Encoder* encoder, draco.GeometryAttribute.Type type, int quantizationBits);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe draco.Encoder* ConstructEncoder(draco.Encoder* memory);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DeleteArray(void* memory);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* @new(ulong size);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void delete(void* memory, ulong size);

	internal static unsafe void DeleteBuffer(byte* bytes)
	{
		DeleteArray(bytes);
	}

	internal static unsafe void InitializeEncoder(int compression_level, draco.Encoder** encoder)
	{
		draco.Encoder* instance;
		// Higher compression means lower speed: level 7 gives speed 3, used for both encode and
		// decode speed below.
		int speed = 10 - compression_level;
		draco.Encoder* memory = (draco.Encoder*)@new(72uL);
		// The flag is set only after construction returns, so an exception frees the block with
		// the matching sized delete before propagating.
		bool constructed = false;
		try
		{
			// A failed allocation leaves instance null rather than calling the constructor.
			if (memory != null)
			{
				instance = ConstructEncoder(memory);
			}
			else
			{
				instance = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(memory, 72uL);
			}
		}
		*encoder = instance;
		// Each attribute's quantization is set only when its bit count is positive; zero or
		// negative skips that call.
		if (ph > 0)
		{
			SetAttributeQuantization(instance, draco.GeometryAttribute.Type.POSITION, ph);
		}
		if (pg > 0)
		{
			SetAttributeQuantization(*encoder, draco.GeometryAttribute.Type.TEX_COORD, pg);
		}
		if (pe > 0)
		{
			SetAttributeQuantization(*encoder, draco.GeometryAttribute.Type.NORMAL, pe);
		}
		if (pc > 0)
		{
			SetAttributeQuantization(*encoder, draco.GeometryAttribute.Type.GENERIC, pc);
		}
		SetSpeedOptions(*encoder, speed, speed);
		akc(*encoder, true);
	}
}
