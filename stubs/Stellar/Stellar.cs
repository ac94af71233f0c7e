// Stand-in for the native Stellar renderer library's types (not to be had): the opaque objects and the enum members the bridge names.
namespace Stellar
{
	public struct Scene { }
	public struct Mesh { }
	public struct Texture { }
	public struct Emission { }
	public struct NativeNode { }
	public struct ff { }
	public struct FgHandle { }

	public enum Device { Gpu, Cpu }
	public enum DenoiserMode { OptixHdr, IntelOid }
	public enum TextureType { Float, Normal, Sphere }
	public enum Visibility { CameraRays, Reflection, Refraction }
	public enum ShapeFlag { CutPlaneCap, Matte }
}
