/*
 * Reflection option enums; each BindingFlags value is a distinct power of two, so values combine
 * by bitwise OR, with Default as zero.
 */
using System;

namespace MarkerMetro.Unity.WinLegacy.Reflection
{
	[Flags]
	public enum BindingFlags
	{
		Default = 0,
		Public = 1,
		Instance = 2,
		InvokeMethod = 16,
		NonPublic = 4,
		Static = 32,
		FlattenHierarchy = 64,
		DeclaredOnly = 128,
		IgnoreCase = 8
	}

	public enum TypeCode
	{
		Byte,
		Int16,
		Int32,
		Int64,
		SByte,
		UInt16,
		UInt32,
		UInt64,
		Single,
		Double,
		Char,
		Boolean,
		String,
		DateTime,
		Decimal,
		Empty,
		DBNull,
		Object
	}
}
