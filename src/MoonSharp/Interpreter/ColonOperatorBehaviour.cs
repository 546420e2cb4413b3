/*
 * Three named choices for how a colon operator is treated.
 */
namespace MoonSharp.Interpreter
{
	public enum ColonOperatorBehaviour
	{
		TreatAsDot,
		TreatAsDotOnUserData,
		TreatAsColon
	}
}
