/*
 * Value types for parts of an ICM colour profile: the header's size, illuminant and two colour
 * spaces, and one tag-table entry with its signature, offset and size, along with the enums these
 * fields use.
 */
using System;
using System.Reflection;


using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Image.ICMProfile
{
	[Serializable]
	public struct ICMProfileHeader
	{
		public int ProfileSize;
		public ColorXYZ PCSIlluminant;
		public ICMColorSpaces DataColorSpace;
		public ICMColorSpaces PCSColorSpace;
	};

	[Obfuscation(Exclude = true)]
	public enum ICMColorSpaces
	{
		/// <summary>
		/// Members have no explicit values, so they number from 0 in declaration order and do not
		/// hold the profile's four-byte signatures.
		/// </summary>
		XYZData,
		labData,
		luvData,
		YCbCrData,
		YxyData,
		rgbData,
		grayData,
		hsvData,
		hlsData,
		cmykData,
		cmyData,
		colourData2,
		colourData3,
		colourData4,
		colourData5,
		colourData6,
		colourData7,
		colourData8,
		colourData9,
		colourData10,
		colourData11,
		colourData12,
		colourData13,
		colourData14,
		colourData15,
	}

	[Serializable]
	public struct TagStructure
	{
		public ICMTagTypes TagSignature;	// should be 32 bits long... 4 chars
		public int TagFileOffset;
		public int TagSize;
	};

	[Obfuscation(Exclude = true)]
	public enum ICMTagTypes
	{
		Unknown,
		Irrelevant,

		WhitePoint,
		BlackPoint,
		MatrixRXYZ,
		MatrixGXYZ,
		MatrixBXYZ,
		ToneCurveR,
		ToneCurveG,
		ToneCurveB,
	}	

}
