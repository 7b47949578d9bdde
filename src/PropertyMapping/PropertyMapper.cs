/*
 * Converts the public read-write properties of ImageAdjustments to and from a string-keyed
 * dictionary, and validates such a dictionary. At type initialization, reflection builds one
 * sorted map from keys to properties. ToDictionary, TryApplyValues and TryValidate all walk that
 * map in its ordinal key order. TryValidate applies values to a fresh ImageAdjustments and then
 * checks ranges and ordering rules on the result.
 */
using System.Collections.Generic;
using System.Reflection;
using ImageProcessing;
using Globalization2;
using Resources2;
using Diagnostics2;
using System.Runtime.CompilerServices;
using System;
using System.Globalization;

namespace PropertyMapping
{
	internal static class PropertyMapper
	{
		/// <summary>
		/// Built once in the static constructor and never modified afterwards; ordinal sorting
		/// fixes the visiting order for every method that walks it.
		/// </summary>
		private static readonly SortedDictionary<string, PropertyInfo> propertyMap;

		/// <summary>
		/// A null source yields the defaults of a new ImageAdjustments; each mapped key appears
		/// exactly once.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Dictionary<string, object> ToDictionary(object source)
		{
			ImageAdjustments adjustments = (ImageAdjustments)(source ?? new ImageAdjustments());
			Dictionary<string, object> dictionary = new Dictionary<string, object>(StringComparer.Ordinal);
			foreach (KeyValuePair<string, PropertyInfo> keyValuePair in PropertyMapper.propertyMap)
			{
				object value = keyValuePair.Value.GetValue(adjustments, null);
				// Enums are written as their names, which TryConvertValue turns back into values
				// through Enum.Parse.
				if (value != null && value.GetType().IsEnum)
				{
					value = value.ToString();
				}
				dictionary.Add(keyValuePair.Key, value);
			}
			return dictionary;
		}

		/// <summary>
		/// Every mapped key must be present; extra keys in values are ignored.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TryApplyValues(object target, IDictionary<string, object> values, out string error)
		{
			error = null;
			if (target == null || values == null)
			{
				error = CultureHelper.SelectByLocale(ResourceStrings.agwv(155360), ResourceStrings.agwv(155412));
				return false;
			}
			foreach (KeyValuePair<string, PropertyInfo> keyValuePair in PropertyMapper.propertyMap)
			{
				object rawValue;
				// The loop stops at the first missing or unconvertible key. Properties visited
				// earlier have already been set on target, so a false result can leave it partly
				// updated.
				if (!values.TryGetValue(keyValuePair.Key, out rawValue))
				{
					error = CultureHelper.SelectByLocale(ResourceStrings.agwv(155430), ResourceStrings.agwv(155504)) + keyValuePair.Key;
					return false;
				}
				object converted;
				if (!PropertyMapper.TryConvertValue(rawValue, keyValuePair.Value.PropertyType, out converted))
				{
					error = CultureHelper.SelectByLocale(ResourceStrings.agwv(155526), ResourceStrings.agwv(155602)) + keyValuePair.Key;
					return false;
				}
				keyValuePair.Value.SetValue(target, converted, null);
			}
			return true;
		}

		/// <summary>
		/// Checks values without touching any caller object; the error text names the failing key
		/// or the broken rule.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TryValidate(IDictionary<string, object> values, out string error)
		{
			error = null;
			// A dictionary with fewer entries than the map cannot hold every key, so it is
			// rejected before any conversion is attempted.
			if (values == null || values.Count < PropertyMapper.propertyMap.Count)
			{
				error = string.Format(CultureInfo.InvariantCulture, CultureHelper.SelectByLocale(ResourceStrings.agwv(155622), ResourceStrings.agwv(155762)), PropertyMapper.propertyMap.Count, 4);
				return false;
			}
			// A scratch object receives the values, so the range checks below run on converted,
			// typed values.
			ImageAdjustments adjustments = new ImageAdjustments();
			if (!PropertyMapper.TryApplyValues(adjustments, values, out error))
			{
				return false;
			}
			// NaN fails every comparison, so without the IsFinite checks a NaN would pass the
			// range tests. Besides fixed ranges (for example sharpen threshold 0.25 to 5, edge
			// radius 1 to 100), several pairs must be ordered. Example: brightness 0.2 with
			// exposure 0.8 passes, while brightness 0.9 with exposure 0.8 fails.
			if (!PropertyMapper.IsFinite(adjustments.GetSharpenAmount()) || adjustments.GetSharpenAmount() < 0f || adjustments.GetSharpenAmount() > 5000f || !PropertyMapper.IsFinite(adjustments.GetSharpenThreshold()) || adjustments.GetSharpenThreshold() < 0.25f || adjustments.GetSharpenThreshold() > 5f || !PropertyMapper.IsFinite(adjustments.GetEdgeStrength()) || adjustments.GetEdgeStrength() < 0.25f || adjustments.GetEdgeStrength() > 5f || adjustments.GetEdgeRadius() < 1 || adjustments.GetEdgeRadius() > 100 || !PropertyMapper.IsFinite(adjustments.GetSaturation()) || adjustments.GetSaturation() < 0f || adjustments.GetSaturation() > 100f || !PropertyMapper.IsFinite(adjustments.GetHueShift()) || adjustments.GetHueShift() < 0f || adjustments.GetHueShift() > 200f || !PropertyMapper.IsFinite(adjustments.GetContrast()) || adjustments.GetContrast() < 0f || adjustments.GetContrast() > 5f || !PropertyMapper.IsFinite(adjustments.GetVignetteStrength()) || adjustments.GetVignetteStrength() < 0f || adjustments.GetVignetteStrength() > 1f || !PropertyMapper.IsFinite(adjustments.GetBrightness()) || !PropertyMapper.IsFinite(adjustments.GetExposure()) || adjustments.GetBrightness() < 0f || adjustments.GetExposure() > 1f || adjustments.GetBrightness() > adjustments.GetExposure() || adjustments.GetPngLevel() > adjustments.GetThreadCount() || adjustments.GetSeedValue() > adjustments.GetFrameIndex() || adjustments.GetChannelOrder() > adjustments.GetBitDepth() || adjustments.GetMinHeight() > adjustments.GetPixelStride() || adjustments.GetCropLeft() > adjustments.GetCropTop() || !PropertyMapper.IsFinite(adjustments.GetBlendRatio()) || !PropertyMapper.IsFinite(adjustments.GetGammaCurve()) || adjustments.GetBlendRatio() > adjustments.GetGammaCurve())
			{
				error = CultureHelper.SelectByLocale(ResourceStrings.agwv(155828), ResourceStrings.agwv(155994));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Only public instance properties that are readable, writable and named with the
		/// agwv(150238) prefix are mapped. The key drops the prefix and lowercases the next
		/// character, so prefix plus "Contrast" maps to "contrast".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static SortedDictionary<string, PropertyInfo> BuildPropertyMap()
		{
			SortedDictionary<string, PropertyInfo> sortedDictionary = new SortedDictionary<string, PropertyInfo>(StringComparer.Ordinal);
			foreach (PropertyInfo propertyInfo in typeof(ImageAdjustments).GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				if (propertyInfo.CanRead && propertyInfo.CanWrite && propertyInfo.Name.StartsWith(ResourceStrings.agwv(150238), StringComparison.Ordinal))
				{
					string text = propertyInfo.Name.Substring(ResourceStrings.agwv(150238).Length);
					string key = char.ToLowerInvariant(text[0]).ToString() + text.Substring(1);
					sortedDictionary.Add(key, propertyInfo);
				}
			}
			return sortedDictionary;
		}

		/// <summary>
		/// Any exception during conversion yields false; result is meaningful only when true is
		/// returned.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool TryConvertValue(object value, Type targetType, out object result)
		{
			result = null;
			bool success;
			try
			{
				if (targetType.IsEnum)
				{
					string text = value as string;
					// Anything that is not a non-empty string is converted as a number. A null
					// becomes 0 through Convert.ToInt32, while an empty string makes
					// Convert.ToInt32 throw, which yields false.
					if (PropertyMapper.IsEmptyText(text))
					{
						result = PropertyMapper.ToEnumValue(targetType, PropertyMapper.ToInt32Value(value, PropertyMapper.GetInvariantCulture()));
					}
					else
					{
						result = PropertyMapper.ParseEnum(targetType, text, true);
					}
					// Rejects numbers that name no member, such as 99 for an enum without that
					// value, whether they came from an integer or a numeric string passed to
					// Enum.Parse.
					success = PropertyMapper.IsEnumDefined(targetType, result);
				}
				else
				{
					// Invariant culture makes "1.5" parse as 1.5 regardless of the user's locale;
					// a null aimed at a value type throws and yields false.
					result = PropertyMapper.ChangeValueType(value, targetType, PropertyMapper.GetInvariantCulture());
					// Floating-point targets also reject NaN and infinities, which
					// Convert.ChangeType accepts from strings such as "NaN".
					if (PropertyMapper.IsSameType(targetType, typeof(float)))
					{
						success = PropertyMapper.CheckFiniteFloat((float)result);
					}
					else if (PropertyMapper.IsSameType(targetType, typeof(double)))
					{
						success = PropertyMapper.CheckFiniteDouble((double)result);
					}
					else
					{
						success = true;
					}
				}
			}
			catch
			{
				success = false;
			}
			return success;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool IsFinite(float value)
		{
			return !PropertyMapper.IsNaNFloat(value) && !PropertyMapper.IsInfinityFloat(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool IsFinite(double value)
		{
			return !PropertyMapper.IsNaNDouble(value) && !PropertyMapper.IsInfinityDouble(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static PropertyMapper()
		{
			// Runs Bootstrapper.agzk before the map is built, so it runs once, before the first
			// use of any member of this class.
			PropertyMapper.InitializeDependencies();
			PropertyMapper.propertyMap = PropertyMapper.BuildPropertyMap();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsEmptyText(object text)
		{
			return string.IsNullOrEmpty((string)text);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ParseEnum(Type enumType, object text, bool ignoreCase)
		{
			return Enum.Parse(enumType, (string)text, ignoreCase);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsEnumDefined(Type enumType, object value)
		{
			return Enum.IsDefined(enumType, value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetInvariantCulture()
		{
			return CultureInfo.InvariantCulture;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ToInt32Value(object value, object provider)
		{
			return Convert.ToInt32(value, (IFormatProvider)provider);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ToEnumValue(Type enumType, int value)
		{
			return Enum.ToObject(enumType, value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ChangeValueType(object value, Type targetType, object provider)
		{
			return Convert.ChangeType(value, targetType, (IFormatProvider)provider);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsSameType(Type first, Type second)
		{
			return first == second;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool CheckFiniteFloat(float value)
		{
			return PropertyMapper.IsFinite(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool CheckFiniteDouble(double value)
		{
			return PropertyMapper.IsFinite(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsNaNFloat(float value)
		{
			return float.IsNaN(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsInfinityFloat(float value)
		{
			return float.IsInfinity(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsNaNDouble(double value)
		{
			return double.IsNaN(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsInfinityDouble(double value)
		{
			return double.IsInfinity(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void InitializeDependencies()
		{
			Bootstrapper.agzk();
		}
	}
}
