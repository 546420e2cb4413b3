/// <summary>
/// Public contract: one parameterless method, Interact, that returns nothing.
/// </summary>
public interface IInteractable
{
	void Interact();
}
