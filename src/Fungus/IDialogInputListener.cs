using UnityEngine;

namespace Fungus
{
	/// <summary>
	/// Interface for recieving dialog input from the dialog input panel.
	/// </summary>
	public interface IDialogInputListener 
	{
		/// <summary>
		/// Called when the dialog input panel asks for the next line.
		/// </summary>
		void OnNextLineEvent();
	}
}
