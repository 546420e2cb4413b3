/*
 * Abstract base for a Button-backed trigger: Awake caches the required Button, then the subclass
 * fills buttonText; Reset clears the read-only activated flag.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public abstract class SampleTrigger : MonoBehaviour {
	public Text buttonText;
	protected Button _button;
	protected bool _activated;

	public bool activated
	{
		get
		{
			return _activated;
		}
	}
	
	void Awake()
	{
		_button = GetComponent<Button>();

		SetButtonText();
	}

	protected abstract void SetButtonText();

	public abstract void ButtonPressed();

	public void Reset()
	{
		_activated = false;
	}
}
