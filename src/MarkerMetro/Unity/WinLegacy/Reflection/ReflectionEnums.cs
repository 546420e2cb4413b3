using System;

namespace MarkerMetro.Unity.WinLegacy.Reflection
{
	[Flags]
	public enum BindingFlags
	{
		Default = 0,
		Public = 1,
		Instance = 2,
		InvokeMethod = 3,
		NonPublic = 4,
		Static = 5,
		FlattenHierarchy = 6,
		DeclaredOnly = 7,
		IgnoreCase = 8
	}

	/// <summary>
	/// Member order differs from System.TypeCode, so the numeric values do not correspond.
	/// </summary>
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
