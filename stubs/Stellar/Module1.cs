// Stand-in for the native Stellar renderer library and the native half of its bridge module (not to be had): every call fails as a call into the absent library does.
using System;

internal static unsafe partial class Module1
{
	/// <summary>
	/// Each member ignores its arguments and throws the DllNotFoundException that Absent builds, so
	/// no call returns a value or pointer, and defaults such as Device.Gpu change nothing.
	/// </summary>
	private static Exception Absent() => new DllNotFoundException("Stellar is not here (stand-in): no renderer, texture, buffer or shape exists");

	internal static bool mib(Stellar.DenoiserMode mode, Stellar.Device device = Stellar.Device.Gpu) => throw Absent();

	internal static void delete(void* block, ulong size) => throw Absent();

	internal static void mqf(Stellar.Scene* scene) => throw Absent();
	internal static void mnp(Stellar.Mesh* mesh) => throw Absent();
	internal static void jhg(StellarGroundUnman* ground, uint flags) => throw Absent();
	internal static void jhh(StellarShapeUnman* shape, uint flags) => throw Absent();

	internal static void mge(Stellar.Texture* texture) => throw Absent();
	internal static void mtw(Stellar.Texture* texture, Stellar.TextureType type) => throw Absent();
	internal static int mtq(Stellar.Texture* texture) => throw Absent();
	internal static int mtr(Stellar.Texture* texture) => throw Absent();
	internal static int mto(Stellar.Texture* texture) => throw Absent();
	internal static int mtp(Stellar.Texture* texture) => throw Absent();
	internal static byte* mtv(Stellar.Texture* texture, int x, int y) => throw Absent();
	internal static int mtt(Stellar.Texture* texture) => throw Absent();

	internal static void mrj(StellarSharedBufferUnman* buffer) => throw Absent();
	internal static void mrk(StellarSharedBufferUnman* buffer) => throw Absent();
	internal static void hqs(StellarSharedBufferUnman* buffer) => throw Absent();

	internal static void stlShape_setVisible(Stellar.NativeNode* node) => throw Absent();
	internal static void stlShape_setHidden(Stellar.NativeNode* node) => throw Absent();
	internal static void stlShape_setVisibilityFlag(Stellar.NativeNode* node, Stellar.Visibility flag, bool value) => throw Absent();
	internal static void stlShape_setFlag(Stellar.NativeNode* node, Stellar.ShapeFlag flag, bool value) => throw Absent();
}
