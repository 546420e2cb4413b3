/*
 * Internal contract: one method given old and new version numbers.
 */
namespace Fungus
{
	internal interface IUpdateable
	{
		void UpdateToVersion(int oldVersion, int newVersion);
	}
}
