/*
 * Serializable input for SkyBuilder.SetSettings, with defaults and a value comparison done by
 * reflection over every public property.
 */
using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.SunSky;

[Serializable]
public class SkySettings
{
	public float Multiplier { get; set; }

	public float PostMultiplier { get; set; }

	public Color3F RgbUnitConversion { get; set; }

	public float Haze { get; set; }

	public float RedBlueShift { get; set; }

	public float Saturation { get; set; }

	public float HorizonBlur { get; set; }

	public float HorizonHeight { get; set; }

	public Color3F GroundColor { get; set; }

	public Color3F NightColor { get; set; }

	public Float3 SunDirection { get; set; }

	public float SunDiskIntensity { get; set; }

	public float SunDiskScale { get; set; }

	public float SunGlowIntensity { get; set; }

	/// <summary>
	/// These defaults are raw settings: SetSettings adds 2 to Haze (giving 2.2), divides
	/// HorizonBlur and HorizonHeight by 10, and multiplies RgbUnitConversion by Multiplier.
	/// </summary>
	public SkySettings()
	{
		Multiplier = 0.23f;
		PostMultiplier = 1f;
		RgbUnitConversion = new Color3F(0.0001f, 0.0001f, 0.0001f);
		Haze = 0.2f;
		RedBlueShift = 0f;
		Saturation = 0.5f;
		HorizonHeight = 0.001f;
		HorizonBlur = 0.1f;
		GroundColor = new Color3F(0.4f, 0.4f, 0.4f);
		NightColor = Color3F.Black;
		SunDirection = new Float3(0f, 0.3f, 0.4f);
		SunDiskIntensity = 0.01f;
		SunDiskScale = 0.5f;
		SunGlowIntensity = 1f;
	}

	/// <summary>
	/// Two settings are equal when each public property's boxed value Equals the other's, checked
	/// in the order GetProperties returns them.
	/// </summary>
	public bool Equals(SkySettings other)
	{
		System.Reflection.PropertyInfo[] properties = GetType().GetProperties();
		foreach (System.Reflection.PropertyInfo propertyInfo in properties)
		{
			object value = propertyInfo.GetValue(this);
			object otherValue = propertyInfo.GetValue(other);
			if (!value.Equals(otherValue))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Folds each property's hash into a seed of 47 by multiplying by 53 and XOR-ing.
	/// </summary>
	public override int GetHashCode()
	{
		int hash = 47;
		System.Reflection.PropertyInfo[] properties = GetType().GetProperties();
		foreach (System.Reflection.PropertyInfo propertyInfo in properties)
		{
			object value = propertyInfo.GetValue(this);
			hash = hash * 53 ^ value.GetHashCode();
		}
		return hash;
	}
}
