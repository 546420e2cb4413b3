using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fills fillImage while the reticle stays on one SampleTrigger, and presses it after MAX_GAZE_TIME
/// seconds of continuous gaze.
/// </summary>
public class SampleGazeSelection : MonoBehaviour {
	const float MAX_GAZE_TIME = 1.5f;

	SampleTrigger _trigger;
	float _elapsedGazeTime;

	public Image reticle;
	public Image fillImage;

	void Awake()
	{
	}

	void Update() 
	{
		// Get our target from the reticle, which is set as a child of the camera
		RaycastHit hit;
		// The ray starts at this object's position and reaches 15 units; a hit without a
		// SampleTrigger leaves _trigger null.
		if (Physics.Raycast(new Ray(transform.position, transform.forward), out hit, 15f))
		{
			if (_trigger == null || hit.collider.gameObject != _trigger.gameObject)
			{
				// Moving to another object starts the gaze over and resets the trigger left behind.
				if (_trigger != null)
				{
					_trigger.Reset();
				}
				_elapsedGazeTime = 0.0f;
				_trigger = hit.collider.gameObject.GetComponent<SampleTrigger>();
			}
		} 
		else 
		{
			// Looking away clears the trigger's activated flag, so the same button can be gazed at
			// again.
			if (_trigger != null)
			{
				_trigger.Reset();
				_trigger = null;
			}
		}


		float gazeUiTimerValue = 0.0f;

		if (_trigger != null && !_trigger.activated) 
		{
			_elapsedGazeTime += Time.deltaTime;
			// Normalised gaze progress, for example 0.75 s / 1.5 s = 0.5, used as the image fill
			// amount.
			gazeUiTimerValue = _elapsedGazeTime / MAX_GAZE_TIME;

			if (gazeUiTimerValue >= 1.0f)
			{
				// The timer restarts after a press so a trigger that stays unactivated is pressed
				// again every 1.5 s.
				_elapsedGazeTime = 0.0f;
				_trigger.ButtonPressed();
			}
		}
		else
		{
			_elapsedGazeTime = 0.0f;
		}

		fillImage.fillAmount = gazeUiTimerValue;
	}
}
