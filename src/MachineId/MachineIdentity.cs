/*
 * Builds a machine fingerprint string from five values joined with a resource separator: a value
 * read from a subkey of the local-machine registry hive, the computer name, two WMI properties and
 * a fixed resource string. The joined text is hashed with SHA-256 over its UTF-8 bytes and turned
 * into lowercase hex behind a resource prefix. The registry and WMI readers catch every exception
 * and return an empty string, so a source that cannot be read only blanks its own slot. All
 * literal text, including the registry path, the WMI names and the query fragments, comes from
 * ResourceStrings.agwv by numeric id. Most internal helpers forward to a single framework call,
 * casting their object arguments to the types that call expects.
 */
using System;
using Resources2;
using Microsoft.Win32;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.CompilerServices;
namespace MachineId
{
  internal static class MachineIdentity
  {
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static string ComputeMachineHash()
	{
	  // The order of the five parts is fixed, so reordering, adding or removing one changes every
	  // hash produced. An empty part still keeps its slot, leaving two adjacent separators rather
	  // than shifting the later values.
	  string text = (string)JoinStrings(GetResourceText(149886), new string[]
	  {
	(string)GetRegistryValueOrEmpty(),
	(string)GetMachineName(),
	(string)GetWmiProperty(GetResourceText(251234), GetResourceText(251268)),
	(string)GetWmiProperty(GetResourceText(251294), GetResourceText(251318)),
	(string)GetResourceText(249676)
	  });
	  // The hash object is disposed in the finally block even if encoding or hashing throws.
	  SHA256 sha256 = (SHA256)CreateSha256();
	  try
	  {
	byte[] bytes = (byte[])ComputeHashBytes(sha256, EncodeText(GetUtf8Encoding(), text));
	// BitConverter.ToString writes each byte as two uppercase hex digits with a separator between
	// pairs, so the 32-byte digest becomes 95 characters. Every occurrence of a resource string is
	// then removed, the text is lowercased with the invariant culture, and a resource prefix is
	// put in front.
	return (string)ConcatStrings(GetResourceText(251346), ToLowerText(ReplaceText(BytesToHexString(bytes), GetResourceText(157720), "")));
	  }
	  finally
	  {
	if (sha256 != null)
	{
	  DisposeObject(sha256);
	}
	  }
	}

	/// <summary>
	/// Opens a subkey of HKEY_LOCAL_MACHINE read-only, reads one named value and returns its
	/// ToString text. A missing key, a missing value or any exception, such as denied access,
	/// yields an empty string.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string ReadMachineRegistryValue()
	{
	  try
	  {
	RegistryKey registryKey = (RegistryKey)OpenRegistrySubKey(Registry.LocalMachine, GetResourceText(251364));
	try
	{
	  object obj;
	  if (registryKey == null)
	  {
		obj = null;
	  }
	  else
	  {
		obj = GetRegistryValue(registryKey, GetResourceText(251430));
	  }
	  if (obj == null)
	  {
		return string.Empty;
	  }
	  return obj.ToString();
	}
	finally
	{
	  // The key is closed on both the value and the no-value paths before the string is returned.
	  if (registryKey != null)
	  {
		DisposeObject(registryKey);
	  }
	}
	  }
	  catch
	  {
	return string.Empty;
	  }
	}

	/// <summary>
	/// Runs a WMI query built from a resource fragment, the property name, a second fragment and
	/// the class name. It returns the text of the first result whose property value is not null. No
	/// results, only null values, or any exception (an invalid query or an unknown property among
	/// them) give an empty string.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string QueryWmiProperty(object wmiClass, object property)
	{
	  try
	  {
	ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher((string)ConcatWmiQuery(GetResourceText(251456), property, GetResourceText(251474), wmiClass));
	try
	{
	  ManagementObjectCollection.ManagementObjectEnumerator enumerator = (ManagementObjectCollection.ManagementObjectEnumerator)GetWmiEnumerator(ExecuteWmiQuery(managementObjectSearcher));
	  try
	  {
		while (MoveNextWmiObject(enumerator))
		{
		  ManagementObject managementObject = (ManagementObject)GetCurrentWmiObject(enumerator);
		  object value = GetManagementPropertyValue(managementObject, property);
		  if (value == null)
		  {
			continue;
		  }
		  // Returning from inside the loop still runs both finally blocks, so the enumerator is
		  // disposed first and then the searcher.
		  return value.ToString();
		}
	  }
	  finally
	  {
		if (enumerator != null)
		{
		  DisposeObject(enumerator);
		}
	  }
	}
	finally
	{
	  if (managementObjectSearcher != null)
	  {
		DisposeObject(managementObjectSearcher);
	  }
	}
	  }
	  catch
	  {
	  }
	  return string.Empty;
	}

	/// <summary>
	/// Every literal in this class is fetched through here: the id is passed unchanged to
	/// ResourceStrings.agwv and its result is returned as object.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetResourceText(int id)
	{
	  return ResourceStrings.agwv(id);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetRegistryValueOrEmpty()
	{
	  return ReadMachineRegistryValue();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetMachineName()
	{
	  return Environment.MachineName;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetWmiProperty(object wmiClass, object property)
	{
	  return QueryWmiProperty(wmiClass, property);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object JoinStrings(object separator, object values)
	{
	  return string.Join((string)separator, (string[])values);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object CreateSha256()
	{
	  return SHA256.Create();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetUtf8Encoding()
	{
	  return Encoding.UTF8;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object EncodeText(object encoding, object text)
	{
	  return ((Encoding)encoding).GetBytes((string)text);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object ComputeHashBytes(object algorithm, object data)
	{
	  return ((HashAlgorithm)algorithm).ComputeHash((byte[])data);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object BytesToHexString(object bytes)
	{
	  return BitConverter.ToString((byte[])bytes);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object ReplaceText(object text, object oldValue, object newValue)
	{
	  return ((string)text).Replace((string)oldValue, (string)newValue);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object ToLowerText(object text)
	{
	  return ((string)text).ToLowerInvariant();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object ConcatStrings(object first, object second)
	{
	  return string.Concat((string)first, (string)second);
	}

	/// <summary>
	/// Throws InvalidCastException if the object does not implement IDisposable. Callers here pass
	/// only the hash object, the registry key, the WMI enumerator or the searcher.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void DisposeObject(object value)
	{
	  ((IDisposable)value).Dispose();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object OpenRegistrySubKey(object key, object name)
	{
	  return ((RegistryKey)key).OpenSubKey((string)name);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetRegistryValue(object key, object name)
	{
	  return ((RegistryKey)key).GetValue((string)name);
	}

	/// <summary>
	/// The caller passes fragment, property, fragment, class in that order. string.Concat treats a
	/// null part as empty.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object ConcatWmiQuery(object first, object second, object third, object fourth)
	{
	  return string.Concat((string)first, (string)second, (string)third, (string)fourth);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object ExecuteWmiQuery(object searcher)
	{
	  return ((ManagementObjectSearcher)searcher).Get();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetWmiEnumerator(object collection)
	{
	  return ((ManagementObjectCollection)collection).GetEnumerator();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetCurrentWmiObject(object enumerator)
	{
	  return ((ManagementObjectCollection.ManagementObjectEnumerator)enumerator).Current;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetManagementPropertyValue(object item, object property)
	{
	  return ((ManagementBaseObject)item)[(string)property];
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool MoveNextWmiObject(object enumerator)
	{
	  return ((ManagementObjectCollection.ManagementObjectEnumerator)enumerator).MoveNext();
	}
  }
}
