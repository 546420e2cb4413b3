/*
 * A gaze button for the sample scene; pressing it asks its 3D ad placement to revolve its ad.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Quarafen.Interface;

public class AdRevolveSampleTrigger : SampleTrigger
{
    public Object3dPlacement object3dControl;

    protected override void SetButtonText()
    {
        buttonText.text = "Look Here To\nRevolve Ad";
    }

    public override void ButtonPressed()
    {
        object3dControl.RevolveAd();
    }
}
