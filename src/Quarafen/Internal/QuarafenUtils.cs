using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Quarafen.Internal {
	public static class QuarafenUtils {

		/// <summary>
		/// Generate Md5 hash for given input string
		/// </summary>
		/// <param name="input">API Endpoint</param>
		/// <returns>Hashed Md5 String</returns>
		public static string GetMd5Hash(string input)
		{
			using (MD5 md5 = MD5.Create())
			{
				// Convert the input string to a byte array and compute the hash.
				byte[] data = md5.ComputeHash(Encoding.UTF8.GetBytes(input));

				// Loop through each byte of the hashed data and format each one as a hexadecimal string.
				StringBuilder sBuilder = new StringBuilder();

				for (int i = 0; i < data.Length; i++)
				{
					// "x2" writes each byte as two lowercase hex digits, so the 16-byte MD5 always
					// becomes 32 characters; a byte of 10 becomes "0a".
					sBuilder.Append(data[i].ToString("x2"));
				}

				// Return the hexadecimal string.
				string md5Hash = sBuilder.ToString();

				// Log cloud signature with Api Endpoint
				QuarafenLogger.LogDeveloper(string.Format("Generated Md5[{0}] from input [{1}]", md5Hash, input));

				return md5Hash;
			}
		}

		/// <summary>
		/// Drops each dash and upper-cases the character after it, lower-casing everything else;
		/// "App-Group" becomes "appGroup". Text after a colon is only lower-cased, with dashes
		/// kept.
		/// </summary>
		public static string ConvertDashToCamelCase (string input) {
			StringBuilder builder = new StringBuilder ();
			bool replaceNext = false; // flag for replace with captial letter
			bool isEncapsulated = false; // json key with periods (e.g. "com.apple.security.application-groups": ) 
			bool isQuote = false; // json quotes flag" 

			for (int i = 0; i < input.Length; i++)
			{
				char letter = input [i];
				if (letter == ':') { // encapsulates beginning of json key 
					isEncapsulated = true; // flag to avoid converting json keys to camel case (a.b.asdfasf -> aBAsdfasdf)

				} else if (isEncapsulated && letter == '\"') { // encapsulates beginning nd end of json key 
					isQuote = !isQuote;
				}

				// A comma outside quotes ends the value, so dash conversion resumes for the next
				// key.
				if (isEncapsulated && !isQuote && letter == ',') {
					isEncapsulated = false;
				}

				if (!isEncapsulated && letter == '-') {
					replaceNext = true;

				} else if (!isEncapsulated && replaceNext != false) {// previous character was a dash
					builder.Append (char.ToUpper (letter));
					replaceNext = false;

				} else {
					builder.Append (char.ToLower (letter));
				}
			}

			return builder.ToString ();

		}
	}
}
