/*
 * Declares the platform-invoke surface of the native "Neuray" library, plus the sequential structs
 * that carry scene, camera, mesh, configuration and render data across the boundary. Managed
 * attribute sets are turned into native ones by CreateUnmanagedAttributeSet, which maps each
 * value's runtime type to an AttributeTypes tag and packs the value into an unmanaged buffer. The
 * resulting pointer, or IntPtr.Zero for an empty set, is passed as the attributeSet argument of
 * the Declare and Modify calls and is released with DeleteUnmanagedAttributeSet. Handle-returning
 * functions such as TransactionApi_Construct and the RenderTarget constructors yield an IntPtr
 * that the matching family of functions takes as its first argument and that a matching destructor
 * takes back.
 */
using System;
using System.Runtime.InteropServices;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Base.Types;
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Raytrace.Neuray.Adapter
{
	public static class NativeMethods
	{
		/// <summary>
		/// Library name without an extension; the runtime adds the platform's file suffix when it
		/// resolves it, and every import in this class binds to it.
		/// </summary>
		private const string neurayDll = "Neuray";

		/// <summary>
		/// Every import declares StdCall, so each must match the calling convention the native
		/// export was built with; a mismatch corrupts the stack on 32-bit x86.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void HelloWorld();

		/// <summary>
		/// Passed by value at their native widths: int and float are 32-bit, short is 16-bit and
		/// double is 64-bit.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TestPassingPrimitives(int integer, float floating, short shorty, double doubly);

		/// <summary>
		/// Holds one int, so it is blittable and its layout is the same on both sides.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SimpleDataStruct
		{
			public int Number;
		}

		/// <summary>
		/// Sequential layout fixes the field order, so the native struct must declare the same
		/// fields in the same order.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct ComplexDataStruct
		{
			public int Number;
			/// <summary>
			/// Marshaled as a pointer to a null-terminated ANSI copy of the string, made for the
			/// duration of the call.
			/// </summary>
			[MarshalAs(UnmanagedType.LPStr)]
			public string Message;
			/// <summary>
			/// Passed through as a raw address; the marshaler neither reads nor frees what it
			/// points to.
			/// </summary>
			public IntPtr Pointer;
			/// <summary>
			/// Embedded inline rather than referenced through a pointer, so its int sits directly
			/// after Pointer.
			/// </summary>
			public SimpleDataStruct simpleData;
			/// <summary>
			/// I1 makes this a single byte, not the four-byte Win32 BOOL that bool fields get by
			/// default.
			/// </summary>
			[MarshalAs(UnmanagedType.I1)]
			public bool Boolean;
		}

		/// <summary>
		/// Count precedes the pointer; the caller owns the memory Ints refers to and must keep
		/// Count in step with it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct ArrayOfIntsStruct
		{
			public int Count;
			public IntPtr Ints;
		}

		/// <summary>
		/// Strings is a raw address that the marshaler does not follow, so its contents and their
		/// count are the caller's responsibility.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct ArrayOfStringsStruct
		{
			public int Count;
			public IntPtr Strings;
		}

		/// <summary>
		/// Each of these struct parameters is copied by value onto the native call.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TestPassingSimpleData(SimpleDataStruct data);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TestPassingComplexData(ComplexDataStruct data);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TestPassingStructWithArrayOfInts(ArrayOfIntsStruct data);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TestPassingStructWithArrayOfStrings(ArrayOfStringsStruct data);

		/// <summary>
		/// int[] is blittable, so the array is pinned and any writes the native side makes land in
		/// it directly; count is passed separately and is not checked against the array length
		/// here.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		public static extern void TestArrayOfInts([In][Out]int[] ints, int count);

		/// <summary>
		/// Each element is converted to an ANSI copy on the way in, and [Out] copies the native
		/// strings back into the array after the call.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		public static extern void TestArrayOfStrings([In][Out]string[] strings, int count);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		public static extern void TestAttributeSet(IntPtr attributeSet);

		/// <summary>
		/// Private; in this class it is reached only through CreateUnmanagedAttributeSet, which
		/// sizes the set from the managed attribute count.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		private static extern IntPtr CreateAttributeSet(int count);

		/// <summary>
		/// The type tag tells the native side how to read the bytes behind value, so it must
		/// describe the same layout that Convert(object) wrote.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		private static extern void AttributeSet_AddAttribute(IntPtr attributeSet, [In]string name, [In]AttributeTypes type, [In]IntPtr value);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		private static extern void DeleteAttributeSet(IntPtr attributeSet);

		/// <summary>
		/// Builds a native attribute set from a managed one: it creates a set sized to
		/// Attributes.Count, then for each key adds the name, a tag from Convert(Type) and a packed
		/// buffer from Convert(object). For example, a key "r" holding the int 5 becomes
		/// AttributeSet_AddAttribute(set, "r", SInt32, pointer to 4 bytes holding 5).
		/// </summary>
		public static IntPtr CreateUnmanagedAttributeSet(AttributeSet attributeSet)
		{
			// An empty set makes no native call and yields IntPtr.Zero, which is also the value
			// DeleteUnmanagedAttributeSet ignores.
			if (attributeSet.Attributes.Count == 0)
				return IntPtr.Zero;

			var result = CreateAttributeSet(attributeSet.Attributes.Count);
			foreach (var key in attributeSet.Attributes.Keys)
			{
				// Both tag and buffer are chosen from the runtime type of Value, not from any
				// declared type, so a boxed float gives Float32 even if the attribute was declared
				// as something wider.
				AttributeSet_AddAttribute(result, key, Convert(attributeSet.Attributes[key].Value.GetType()), Convert(attributeSet.Attributes[key].Value));
			}

			return result;
		}

		/// <summary>
		/// Counterpart of CreateUnmanagedAttributeSet, to be called with the pointer it returned.
		/// </summary>
		public static void DeleteUnmanagedAttributeSet(IntPtr attributeSet)
		{
			// Skips the native call for the IntPtr.Zero that an empty managed set produces.
			if (attributeSet == IntPtr.Zero)
				return;

			DeleteAttributeSet(attributeSet);
		}

		/// <summary>
		/// Members take their implicit values from 0 up to 13 in declaration order and cross to
		/// native code as ints, so inserting or reordering members changes the number native code
		/// receives.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public enum AttributeTypes
		{
			Float32, // single
			Float64, // double
			SInt32,// int
			UInt32,// uint
			Boolean,//bool
			Color3F, //3 float color
			Color4F, //4 float color
			Vector2, //2 float vector
			Vector3, //3 float vector
			Vector4, //4 float vector
			/// <summary>
			/// Sent as a pointer to one null-terminated ANSI string.
			/// </summary>
			String,
			Ref, //string of ref
			Matrix44,//4x4 float matrix
			/// <summary>
			/// Sent as a single ANSI string with the elements joined by newlines, not as an array
			/// of pointers.
			/// </summary>
			StringArray,
		}

		/// <summary>
		/// Maps a runtime type to its tag by exact type equality, so a type that merely derives
		/// from one of these is not matched and falls through to the exception.
		/// </summary>
		private static AttributeTypes Convert(Type type)
		{
			if (type == typeof(float))
				return AttributeTypes.Float32;
			if (type == typeof(double))
				return AttributeTypes.Float64;
			if (type == typeof(int))
				return AttributeTypes.SInt32;
			if (type == typeof(uint))
				return AttributeTypes.UInt32;
			if (type == typeof(bool))
				return AttributeTypes.Boolean;
			// Color3 shares the Color3F tag because Convert(object) turns a Color3 into the same
			// three floats.
			if (type == typeof(Color3F) || type == typeof(Color3))
				return AttributeTypes.Color3F;
			if (type == typeof(Color4F) || type == typeof(Color4))
				return AttributeTypes.Color4F;
			if (type == typeof(Float2))
				return AttributeTypes.Vector2;
			if (type == typeof(Float3))
				return AttributeTypes.Vector3;
			if (type == typeof(Float4))
				return AttributeTypes.Vector4;
			if (type == typeof(string))
				return AttributeTypes.String;
			if (type == typeof(Ref))
				return AttributeTypes.Ref;
			if (type == typeof(Matrix44))
				return AttributeTypes.Matrix44;
			if (type == typeof(string[]))
				return AttributeTypes.StringArray;
			// An MdlEnum travels as UInt32 because Convert(object) writes its CurVal as four
			// unsigned bytes.
			if (type == typeof(MdlEnum))
				return AttributeTypes.UInt32;

			// Any type without a branch here throws, which stops CreateUnmanagedAttributeSet part
			// way through its loop.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Allocates an unmanaged buffer laid out as the tag from Convert(Type) describes, and
		/// returns its address. The branches here and in Convert(Type) must stay paired one to one.
		/// A null value returns IntPtr.Zero.
		/// </summary>
		private static IntPtr Convert(object value)
		{
			if (value == null)
				return IntPtr.Zero;

			var type = value.GetType();

			if (type == typeof(float))
			{
				// Marshal.Copy has overloads for float, double and int arrays, so each scalar is
				// wrapped in a one-element array in order to be copied.
				var floats = new float[] { (float)value };
				var result = Marshal.AllocHGlobal(4);
				Marshal.Copy(floats, 0, result, 1);
				return result;
			}

			if (type == typeof(double))
			{
				var doubles = new double[] { (double)value };
				var result = Marshal.AllocHGlobal(8);
				Marshal.Copy(doubles, 0, result, 1);
				return result;
			}

			if (type == typeof(int))
			{
				var ints = new int[] { (int)value };
				var result = Marshal.AllocHGlobal(4);
				Marshal.Copy(ints, 0, result, 1);
				return result;
			}

			if (type == typeof(uint))
			{
				// Marshal.Copy has no uint overload, so the value is split into bytes by hand,
				// least significant first; 0x11223344 becomes 44, 33, 22, 11.
				var uintValue = (uint)value;
				var bytes = new byte[] { (byte)(uintValue & 0xff), (byte)((uintValue & 0xff00) >> 8), (byte)((uintValue & 0xff0000) >> 16), (byte)((uintValue & 0xff000000) >> 24) };
				var result = Marshal.AllocHGlobal(4);
				Marshal.Copy(bytes, 0, result, 4);
				return result;
			}

			if (type == typeof(bool))
			{
				// One byte, 1 for true and 0 for false, which matches the one-byte Boolean tag.
				var bytes = new byte[] { (bool)value ? (byte)1 : (byte)0 };
				var result = Marshal.AllocHGlobal(1);
				Marshal.Copy(bytes, 0, result, 1);
				return result;
			}

			if (type == typeof(Color3F))
			{
				var color = (Color3F)value;
				var floats = new float[] { color.R, color.G, color.B };
				// Three 4-byte floats give 12 bytes in R, G, B order.
				var result = Marshal.AllocHGlobal(3 * 4);
				Marshal.Copy(floats, 0, result, 3);
				return result;
			}

			if (type == typeof(Color3))
			{
				// Converted to its float form first, so the native side always receives floats for
				// either color type.
				var color = ((Color3)value).ToColor3F();
				var floats = new float[] { color.R, color.G, color.B };
				var result = Marshal.AllocHGlobal(3 * 4);
				Marshal.Copy(floats, 0, result, 3);
				return result;
			}

			if (type == typeof(Color4F))
			{
				var color = (Color4F)value;
				var floats = new float[] { color.R, color.G, color.B, color.A };
				// Four floats in R, G, B, A order give 16 bytes.
				var result = Marshal.AllocHGlobal(4 * 4);
				Marshal.Copy(floats, 0, result, 4);
				return result;
			}

			if (type == typeof(Color4))
			{
				var color = ((Color4)value).ToColor4F();
				var floats = new float[] { color.R, color.G, color.B, color.A };
				var result = Marshal.AllocHGlobal(4 * 4);
				Marshal.Copy(floats, 0, result, 4);
				return result;
			}

			if (type == typeof(Float2))
			{
				var vector = (Float2)value;
				// Vectors are packed component by component, two, three or four floats at 4 bytes
				// each.
				var floats = new float[] { vector.X, vector.Y };
				var result = Marshal.AllocHGlobal(2 * 4);
				Marshal.Copy(floats, 0, result, 2);
				return result;
			}

			if (type == typeof(Float3))
			{
				var vector = (Float3)value;
				var floats = new float[] { vector.X, vector.Y, vector.Z };
				var result = Marshal.AllocHGlobal(3 * 4);
				Marshal.Copy(floats, 0, result, 3);
				return result;
			}

			if (type == typeof(Float4))
			{
				var vector = (Float4)value;
				var floats = new float[] { vector.X, vector.Y, vector.Z, vector.W };
				var result = Marshal.AllocHGlobal(4 * 4);
				Marshal.Copy(floats, 0, result, 4);
				return result;
			}

			if (type == typeof(Matrix44))
			{
				var matrix = (Matrix44)value;
				// Row a first, then b, c and d, each as x, y, z, w, for 16 floats or 64 bytes.
				var floats = new float[] { matrix.a.x, matrix.a.y, matrix.a.z, matrix.a.w,
					matrix.b.x, matrix.b.y, matrix.b.z, matrix.b.w,
					matrix.c.x, matrix.c.y, matrix.c.z, matrix.c.w,
					matrix.d.x, matrix.d.y, matrix.d.z, matrix.d.w };
				var result = Marshal.AllocHGlobal(16 * 4);
				Marshal.Copy(floats, 0, result, 16);
				return result;
			}

			if (type == typeof(string))
			{
				// Allocates a null-terminated copy in the ANSI code page; characters outside that
				// code page are replaced during the conversion.
				return Marshal.StringToHGlobalAnsi((string)value);
			}

			if (type == typeof(string[]))
			{
				var stringArray = (string[])value;
				// Packed as one string, so {"a", "b"} is sent as "a\nb".
				return Marshal.StringToHGlobalAnsi(string.Join("\n", stringArray));
			}

			if (type == typeof(MdlEnum))
			{
				// CurVal is cast to uint and then split into four bytes, least significant first,
				// as in the uint branch.
				var uintValue = (uint)((MdlEnum)value).CurVal;
				var bytes = new byte[] { (byte)(uintValue & 0xff), (byte)((uintValue & 0xff00) >> 8), (byte)((uintValue & 0xff0000) >> 16), (byte)((uintValue & 0xff000000) >> 24) };
				var result = Marshal.AllocHGlobal(4);
				Marshal.Copy(bytes, 0, result, 4);
				return result;
			}

			if (type == typeof(Ref))
			{
				var stringValue = ((Ref)value).Reference;
				// A Ref with a null Reference yields IntPtr.Zero rather than a pointer to an empty
				// string.
				if (stringValue != null)
					return Marshal.StringToHGlobalAnsi(stringValue);

				return IntPtr.Zero;
			}

			throw new NotSupportedException();
		}

		/// <summary>
		/// Sequential layout fixes the field order, so it has to match the native camera struct
		/// field for field. The bool fields use I1 and so take one byte each.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct CameraStruct
		{
			[MarshalAs(UnmanagedType.I1)]
			public bool Orthographic;
			public double FocalLength;
			public double Aperture;
			public double ClipMin;
			public double ClipMax;
			public double OffsetX;
			public double OffsetY;
			public int ResolutionX;
			public int ResolutionY;
			public double Aspect;
			public int WindowXL;
			public int WindowXH;
			public int WindowYL;
			public int WindowYH;
			public int Frame;
			public double FrameTime;
			[MarshalAs(UnmanagedType.I1)]
			public bool BackplateLensEffectsEnabled;
			[MarshalAs(UnmanagedType.I1)]
			public bool BackplateTonemappingEnabled;
		}

		/// <summary>
		/// Enabled has no MarshalAs, so it is marshaled as a four-byte Win32 BOOL and not as a
		/// single byte.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct ConfigGpuDeviceStruct
		{
			public UInt32 GpuId;
			public bool Enabled;
		}

		/// <summary>
		/// The string fields are marshaled as ANSI copies that exist only while the call runs.
		/// GpuDevices is a raw address that the marshaler does not follow, and NumGpuDevices
		/// travels beside it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct ConfigurationStruct
		{
			[MarshalAs(UnmanagedType.I1)]
			public bool EnableAdminWebsite;
			public int AdminWebsitePort;
			[MarshalAs(UnmanagedType.LPStr)]
			public string LogFilename;
			[MarshalAs(UnmanagedType.LPStr)]
			public string ShaderPath;
			[MarshalAs(UnmanagedType.LPStr)]
			public string ProxyServer;
			[MarshalAs(UnmanagedType.LPStr)]
			public string ProxyUsername;
			[MarshalAs(UnmanagedType.LPStr)]
			public string ProxyPassword;
			public float CpuLoad;
			[MarshalAs(UnmanagedType.I1)]
			public bool CpuEnabled;
			[MarshalAs(UnmanagedType.I1)]
			public bool GpuDetectionEnabled;
			public int NumGpuDevices;
			public IntPtr GpuDevices;
		}

		/// <summary>
		/// Float3 fields are embedded inline, so Float3's own layout is part of this struct's
		/// layout; faces crosses as the enum's underlying integer.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct DecalStruct
		{
			public Float3 boundsMin;
			public Float3 boundsMax;
			public Float3 uvBoundsMin;
			public Float3 uvBoundsMax;
			public int priority;
			public int textureSpace;
			public Decal.DecalFaceTypes faces;
			[MarshalAs(UnmanagedType.LPStr)]
			public string projectionReference;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct FunctionStruct
		{
			[MarshalAs(UnmanagedType.LPStr)]
			public string FunctionDecl;
		}

		/// <summary>
		/// Unlike the other pointer and count pairs, the pointer comes before the count here.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct GroupStruct
		{
			public IntPtr Attached;
			public int NumAttached;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct ImageFileStruct
		{
			[MarshalAs(UnmanagedType.LPStr)]
			public string Filename;
		}

		/// <summary>
		/// Three raw pixel pointers followed by the dimensions; the marshaler does not check or
		/// free any of the buffers.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct ImageStruct
		{
			public IntPtr RGBEColorData;
			public IntPtr LDRColorData;
			public IntPtr HDRColorData;
			public int Width;
			public int Height;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct InstanceStruct
		{
			[MarshalAs(UnmanagedType.LPStr)]
			public string Attached;
		}

		/// <summary>
		/// Twelve floats in rows A to D, then a count and a raw pointer for the extra transform
		/// data.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct InstanceTransformStruct
		{
			public float AX;
			public float AY;
			public float AZ;

			public float BX;
			public float BY;
			public float BZ;

			public float CX;
			public float CY;
			public float CZ;

			public float DX;
			public float DY;
			public float DZ;

			public int SrtCount;
			public IntPtr SrtData;
		}

		/// <summary>
		/// Both enums cross as their underlying integer values.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct LightStruct
		{
			public Light.LightTypes LightType;
			public Light.LightShapes LightShape;

			public double AreaSize;
			public double x;
			public double y;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct MaterialStruct
		{
			[MarshalAs(UnmanagedType.LPStr)]
			public string SurfaceGroup;
			[MarshalAs(UnmanagedType.LPStr)]
			public string DisplacementGroup;
		}

		/// <summary>
		/// ClipLight has no MarshalAs, so it is a four-byte BOOL placed after the six floats.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct OptionsSectionPlaneStruct
		{
			public float NormalX;
			public float NormalY;
			public float NormalZ;

			public float OriginX;
			public float OriginY;
			public float OriginZ;
			public bool ClipLight;
		}

		/// <summary>
		/// SectionPlanes is a raw address that travels with NumSectionPlanes; the marshaler does
		/// not follow it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct OptionsStruct
		{
			public double FilterSize;
			public int NumSectionPlanes;
			public IntPtr SectionPlanes;
		}

		/// <summary>
		/// Refers to the options object, root group and camera instance by name rather than
		/// embedding them.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SceneStruct
		{
			[MarshalAs(UnmanagedType.LPStr)]
			public string Options;
			[MarshalAs(UnmanagedType.LPStr)]
			public string RootGroup;
			[MarshalAs(UnmanagedType.LPStr)]
			public string CameraInstance;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct ShaderGraphStruct
		{
			[MarshalAs(UnmanagedType.LPStr)]
			public string ShaderGraphDecl;
			[MarshalAs(UnmanagedType.LPStr)]
			public string DeclSourceFile;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct TextureStruct
		{
			[MarshalAs(UnmanagedType.LPStr)]
			public string Image;
		}

		/// <summary>
		/// Each data pointer follows its own count; the marshaler copies only the counts and
		/// addresses, not the arrays behind them.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct TriangleMeshStruct
		{
			public int NumVertices;
			public IntPtr Vertices;

			public int NumNormals;
			public IntPtr Normals;

			public int NumFaces;
			public IntPtr Faces;

			public int NumUVs;
			public IntPtr UVs;
		}

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		public static extern void DeleteMDLDistiller(IntPtr mdlDistillerStruct);

		/// <summary>
		/// Returns a native handle as an IntPtr; nothing in this class wraps or releases it.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr Api_CreateTransaction();

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void Api_InitializeNeuray();

		/// <summary>
		/// The struct is copied in for the call, and its string fields are converted to ANSI copies
		/// that live only for that call.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void Api_Configure(
			[In]ConfigurationStruct configuration);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void Api_AddShaderPath(
			[MarshalAs(UnmanagedType.LPStr)]string shaderSearchPath);
			
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void Api_AddResourcePath(
			[MarshalAs(UnmanagedType.LPStr)]string resourceSearchPath);

		/// <summary>
		/// U1 sends the flag as one byte.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void Api_Start([MarshalAs(UnmanagedType.U1)]bool blocking);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void Api_LoadShaders();

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void Api_Shutdown();
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void Api_SetAllowLeaks([MarshalAs(UnmanagedType.U1)]bool allowLeaks);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void Api_ChangeRenderDevice([MarshalAs(UnmanagedType.U1)]bool enableGpu, [MarshalAs(UnmanagedType.U1)]bool enableCpu);
		
		/// <summary>
		/// Returning an interface type makes the marshaler treat the native result as a COM
		/// interface pointer and wrap it in a runtime-callable wrapper.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern IClusterManager Api_GetClusterManager();
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern IMdlImporter Api_MdlImporter();
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern int Api_GetPhysicalMemory();
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern int Api_GetCpuProcessourCount();
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern int Api_GetNumberOfGpus();
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void Api_SetCpuLoad(float limit);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern float Api_GetCpuLoad();
		
		/// <summary>
		/// enable has no MarshalAs, so it crosses as a four-byte BOOL, unlike the U1 flags above.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void Api_EnableCpu(
			[MarshalAs(UnmanagedType.LPStr)] string renderer, bool enable);
		
		/// <summary>
		/// The bool return has no MarshalAs, so it is read as a four-byte BOOL, where any nonzero
		/// value is true.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern bool Api_IsCpuEnabled(
			[MarshalAs(UnmanagedType.LPStr)] string renderer);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern uint Api_GetHighestGpuId();

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void Api_EnableGpu(uint index,
			[MarshalAs(UnmanagedType.LPStr)] string renderer, bool enable);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern bool Api_IsGpuEnabled(uint index,
			[MarshalAs(UnmanagedType.LPStr)] string renderer);

		/// <summary>
		/// The name comes back as a raw pointer, not a managed string, so the caller has to read it
		/// out with a Marshal string call.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void Api_GetGpuName(
			uint index, out IntPtr name);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern int Api_GetGpuProcessourCount(uint index);

		/// <summary>
		/// long is 64-bit, so memory sizes above 2 GiB fit.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern long Api_GetGpuMemorySize(uint index);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern int Api_GetGpuCudaDeviceId(uint index);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern int Api_GetGpuCudaComputeCapabilityMajor(uint index);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern int Api_GetGpuCudaComputeCapabilityMinor(uint index);
		
		/// <summary>
		/// Returns the handle that every TransactionApi_* function takes as its first argument and
		/// that TransactionApi_Destructor takes back.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr TransactionApi_Construct(IntPtr transaction,
			IntPtr importApi, IntPtr neuray);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_Destructor(
			IntPtr transactionApi);
		
		/// <summary>
		/// Commit and Cancel both act on the same transaction handle.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_Commit(IntPtr transactionApi);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_Cancel(IntPtr transactionApi);
		
		/// <summary>
		/// String parameters without MarshalAs use the default Ansi character set here, so they
		/// arrive as null-terminated ANSI strings just as the explicit LPStr ones do.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_DeclareImage(
			IntPtr transactionApi, string imageName, [In] ImageStruct image, IntPtr attributeSet);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_Delete(
			IntPtr transactionApi, string objectName);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_DeclareTexture(IntPtr transactionApi,
			string textureName, [In] TextureStruct texture, IntPtr attributeSet);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_DeclareCameraEnvironment(IntPtr transactionApi,
			string cameraName, string environmentShader);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_SetBackplateFunction(IntPtr transactionApi, 
			string cameraName, string backplateFn);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_SetBackplateColor(IntPtr transactionApi, string cameraName,
			float r, float g, float b, float a);

		/// <summary>
		/// attributeSet is expected to be a pointer from CreateUnmanagedAttributeSet or IntPtr.Zero
		/// for no attributes; the same holds for every Declare and Modify call below.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_DeclareCamera(IntPtr transactionApi,
			[MarshalAs(UnmanagedType.LPStr)] string cameraName,
			[In] CameraStruct camera, IntPtr attributeSet);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_ModifyCamera(IntPtr transactionApi,
			string cameraName, [In] CameraStruct camera, IntPtr attributeSet);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_ModifyCameraWindow(IntPtr transactionApi,
			string cameraName, [In] CameraStruct camera, IntPtr attributeSet);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_DeclareInstance(IntPtr transactionApi,
			[MarshalAs(UnmanagedType.LPStr)] string instanceName,
			[In] InstanceStruct instance, IntPtr attributeSet);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_ModifyInstance(IntPtr transactionApi,
			string instanceName,
			[In] InstanceStruct instance, IntPtr attributeSet);

		/// <summary>
		/// Takes no attribute set, only the transform struct.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_SetInstanceTransform(IntPtr transactionApi,
			string instanceName,
			[In] InstanceTransformStruct instance);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_CreateLightProfile(IntPtr transactionApi,
			string lightProfileName, string lightShaderName, string profileFilepath);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_DeclareOptions(IntPtr transactionApi,
			string optionsName, [In] OptionsStruct options, IntPtr attributeSet);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_ModifyOptions(IntPtr transactionApi,
			string optionsName, [In] OptionsStruct options, IntPtr attributeSet);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_DeclareProjector(IntPtr transactionApi,
			string projectorName, string instanceName, string coordinateTransformShaderName);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_ModifyDecal(IntPtr transactionApi,
			string decalName, [In] DecalStruct decal, IntPtr attributeSet);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_DeclareDecal(IntPtr transactionApi,
			string decalName, [In] DecalStruct decal, IntPtr attributeSet);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_SetCameraShutterTime(IntPtr transactionApi,
			string optionsName, float minTime, float maxTime);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_ModifyAttributes(IntPtr transactionApi,
			string objectName, IntPtr attributeSet);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_DeleteAttribute(IntPtr transactionApi,
			string attributeSet, string attribute);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_DeclareShader(IntPtr transactionApi,
			string functionName, [In] FunctionStruct function, IntPtr attributeSet);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_ModifyShader(IntPtr transactionApi,
			string functionName, [In] FunctionStruct function, IntPtr attributeSet);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_CreateShaderConnection(IntPtr transactionApi,
			string functionName, string targetFunction, string parameterLinked, string resultParameter);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_RemoveShaderConnection(IntPtr transactionApi,
			string targetFunction, string parameterLinked);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_DeclareMaterial(IntPtr transactionApi,
			string materialName, [In] MaterialStruct material, IntPtr attributeSet);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_ModifyMaterial(IntPtr transactionApi,
			string materialName, [In] MaterialStruct material, IntPtr attributeSet);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_DeclareShaderGraph(IntPtr transactionApi,
			string materialName, [In] ShaderGraphStruct material, IntPtr attributeSet);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_ModifyShaderGraph(IntPtr transactionApi,
			string materialName, [In] ShaderGraphStruct material, IntPtr attributeSet);

		/// <summary>
		/// The distillation result is exchanged through a raw pointer that the marshaler does not
		/// copy back.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_ProcessMDLDistiller(IntPtr transactionApi,
			string shaderGraphName, int distillerTextureWidth, int distillerTextureHeight, [Out] IntPtr mdlDistillationStruct);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_DeclareTriangleMesh(IntPtr transactionApi,
			string meshName, [In] TriangleMeshStruct mesh, IntPtr attributeSet);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_ModifyMeshUVs(IntPtr transactionApi,
			string meshName, [In] TriangleMeshStruct mesh, IntPtr attributeSet);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_DeleteTriangleMesh(IntPtr transactionApi, string meshName);

		/// <summary>
		/// displacable has no MarshalAs, so it is a four-byte BOOL.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_ModifyTriangleMeshDisplacability(IntPtr transactionApi,
			string meshName, bool displacable);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_DeclareLight(IntPtr transactionApi,
			string lightName, [In] LightStruct light, IntPtr attributeSet);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_ModifyLight(IntPtr transactionApi,
			string lightName, [In] LightStruct light, IntPtr attributeSet);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_DeclareGroup(IntPtr transactionApi,
			[MarshalAs(UnmanagedType.LPStr)] string groupName,
			[In] GroupStruct group, IntPtr attributeSet);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_ModifyGroup(IntPtr transactionApi,
			string groupName, [In] GroupStruct group, IntPtr attributeSet);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_GroupInstanceInsert(IntPtr transactionApi,
			string groupName, string instanceName);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_GroupInstanceDelete(IntPtr transactionApi,
			string groupName, string instanceName);

		/// <summary>
		/// Takes the scene struct of object names and no attribute set.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_DeclareScene(IntPtr transactionApi,
			string sceneName, [In] SceneStruct sceneData);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_ModifyScene(IntPtr transactionApi,
			string sceneName, [In] SceneStruct sceneData);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_Reshape(IntPtr transactionApi,
			string cameraName, int width, int height);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_ClearProgression(IntPtr transactionApi);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void TransactionApi_ExportToMI(IntPtr transactionApi,
			string filename, string worldName, string cameraInstanceName, string optionsName);
		
		/// <summary>
		/// Each constructor returns a handle that the RenderTarget_* functions take as their first
		/// argument and that RenderTarget_Destructor takes back.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr RenderTargetLDR_Constructor();
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr RenderTargetLabel_Constructor();
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr RenderTargetAlpha_Constructor();
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr RenderTargetDepth_Constructor();

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr RenderTargetHDR_Constructor();

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void RenderTarget_Destructor(IntPtr renderTarget);
		
		/// <summary>
		/// Returns a raw pointer into native pixel memory for the given buffer and layer; its
		/// format is given by RenderTarget_IsHDR and RenderTarget_IsFloat.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr RenderTarget_GetData(
			IntPtr renderTarget, int bufferIndex, int layerIndex);
		
		/// <summary>
		/// U1 reads the result as one byte, unlike the four-byte default that Api_IsCpuEnabled
		/// uses.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool RenderTarget_IsHDR(IntPtr renderTarget);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool RenderTarget_IsFloat(IntPtr renderTarget);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern int RenderTarget_GetWidth(IntPtr renderTarget);

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern int RenderTarget_GetHeight(IntPtr renderTarget);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void RenderTarget_SetSize(IntPtr renderTarget,
			int width, int height);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void RenderTarget_DisposeTarget(
			IntPtr renderTarget);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void RenderTarget_SetDescaling(
			IntPtr renderTarget, int factor);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern int RenderTarget_GetDescaling(
			IntPtr renderTarget);
			
		/// <summary>
		/// bufferResult is sent as an ANSI string naming what the buffer at bufferIndex holds,
		/// together with its layer count.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void RenderTarget_SetBufferTarget(
			IntPtr renderTarget, int bufferIndex, 
			[MarshalAs(UnmanagedType.LPStr)] string bufferResult, int layerCount);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void RenderTarget_ClearBuffer(
			IntPtr renderTarget, int bufferIndex);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern int RenderTarget_GetBufferCount(
			IntPtr renderTarget);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern int RenderTarget_GetLayerCount(
			IntPtr renderTarget, int bufferIndex);
		
		/// <summary>
		/// Returns a separate buffer handle; RenderTargetBuffer_StoreFromRenderTarget fills it from
		/// a render target handle.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr RenderTargetBuffer_Constructor();
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void RenderTargetBuffer_Destructor(
			IntPtr renderTargetBuffer);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr RenderTargetBuffer_GetData(
			IntPtr renderTargetBuffer, int bufferIndex, int layerIndex);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool RenderTargetBuffer_IsHDR(
			IntPtr renderTargetBuffer);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool RenderTargetBuffer_IsFloat(
			IntPtr renderTargetBuffer);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern int RenderTargetBuffer_GetWidth(
			IntPtr renderTargetBuffer);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern int RenderTargetBuffer_GetHeight(
			IntPtr renderTargetBuffer);
		
		/// <summary>
		/// swapRedAndBlue crosses as one byte and chooses whether the red and blue channels are
		/// exchanged while storing.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern void RenderTargetBuffer_StoreFromRenderTarget(
			IntPtr renderTargetBuffer, IntPtr renderTarget,
			[MarshalAs(UnmanagedType.U1)]bool swapRedAndBlue);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern int RenderTargetBuffer_GetBufferCount(
			IntPtr renderTargetBuffer);
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern int RenderTargetBuffer_GetLayerCount(
			IntPtr renderTargetBuffer, int bufferIndex);

		/// <summary>
		/// The CudaCheck functions take no handle and query the CUDA installation directly.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool CudaCheck_IsValid();

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern int CudaCheck_GetDriverVersion();

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern int CudaCheck_GetRuntimeVersion();

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern int CudaCheck_GetDeviceCount();
		
		/// <summary>
		/// I4 reads the status as a 32-bit integer and casts it to the enum.
		/// </summary>
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		[return: MarshalAs(UnmanagedType.I4)]
		public static extern NvAPI_Status GpuInfo_Initialize();
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GpuInfo_SLIEnabled();
		
		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		[return: MarshalAs(UnmanagedType.U8)]
		public static extern long GpuInfo_DrvVersion();

		[DllImport(neurayDll, CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr CreateMDLDistiller();

		/// <summary>
		/// Flags lets members be combined with |; each value is a single bit, so combinations never
		/// overlap.
		/// </summary>
		[Flags]
		[Obfuscation(Exclude = true)]
		public enum LoadLibraryExFlags : uint
		{
			DontResolveDllReferences = 0x00000001,
			LoadLibraryAsDatafile = 0x00000002,
			LoadIgnoreCodeAuthzLevel = 0x00000010
		}
	}
}
