/*
 * A gaze button that stays disabled with a loading label until its interstitial's video is ready.
 * It then shows the play prompt and plays the video when pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Quarafen.Interface;

public class InterstitialSampleTrigger : SampleTrigger
{
    public InterstitialPlacement interstitialControl;

    private string _buttonMessage;

    void Start()
    {
        if (interstitialControl.VideoIsReady)
        {
            HandleVideoReady();
        }
        else
        {
            interstitialControl.AssetReady += HandleVideoReady;
        }
    }

    private void HandleVideoReady()
    {
        // Unsubscribing first keeps a later AssetReady from running this again.
        interstitialControl.AssetReady -= HandleVideoReady;
        buttonText.text = _buttonMessage;
        _button.interactable = true;
    }

    /// <summary>
    /// The final label waits in _buttonMessage until HandleVideoReady shows it.
    /// </summary>
    protected override void SetButtonText()
    {
        buttonText.text = "Video is loading...";
        _button.interactable = false;
        _buttonMessage = "Look Here To\nPlay Video";
    }

    public override void ButtonPressed()
    {
        if (interstitialControl.VideoIsReady)
        {
            interstitialControl.PlayVideo(string.Empty);
        }
    }
}
