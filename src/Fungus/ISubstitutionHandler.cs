using System.Text;

namespace Fungus
{
	/// <summary>
	/// Defines objects that perform string substitutions to create new output strings.
	/// </summary>
	public interface ISubstitutionHandler 
	{
		/// <summary>
		/// Edits the given StringBuilder in place rather than building a new string.
		/// </summary>
		bool SubstituteStrings (StringBuilder input);
	}
}
