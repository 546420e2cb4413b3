using UnityEngine;

namespace Fungus
{
	/// <summary>
	/// Interface to be implemented by localizable items.
	/// </summary>
	public interface ILocalizable
	{
		/// <summary>
		/// Standard text is read and replaced through this pair; description and id are read-only.
		/// </summary>
		string GetStandardText ();

		void SetStandardText (string standardText);

		string GetDescription ();

		string GetStringId ();
	}
}
