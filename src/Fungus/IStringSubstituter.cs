using System.Text;

namespace Fungus
{
	/// <summary>
	/// Provides methods to manage and use SubstitutionHandlers
	/// </summary>
	public interface IStringSubstituter
	{
		StringBuilder _StringBuilder { get; }

		/// <summary>
		/// Processes SubstitutionHandler Generics to cache static types
		/// </summary>
		void CacheSubstitutionHandlers();

		/// <summary>
		/// Substitutes strings and their matched values as specified in {$VARNAME} blocks
		/// </summary>
		/// <param name="input">Input to substitute variables into</param>
		/// <returns></returns>
		string SubstituteStrings(string input);

		/// <summary>
		/// Works on the caller's StringBuilder in place instead of returning a new string, and
		/// reports the outcome as a bool.
		/// </summary>
		bool SubstituteStrings(StringBuilder input);
	}
}
