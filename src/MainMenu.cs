/*
 * Connects the main menu to Settings and to TeamUtility's InputManager. Awake restores input
 * bindings saved as XML in PlayerPrefs, OnDisable saves them under the same key, and the public
 * methods pass UI choices on to Settings, EventManager and an ad placement.
 */
using UnityEngine;
using TeamUtility.IO;
using System.IO;
using System.Text;
using Quarafen.Interface;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour {

	public Toggle vrToggle;
	public Toggle conToggle;
	public Toggle disToggle;
	public Toggle bodyToggle;
	public InterstitialPlacement placement;

	private void Awake()
	{
		PlayerPrefsLoad ();

		// Only the controller and body toggles are synced from Settings here.
		conToggle.isOn = Settings.instance.controller;
		bodyToggle.isOn = Settings.instance.showBody;
	}

	// Update is called once per frame
	void Update () {

		if (Input.GetKeyDown (KeyCode.Escape))
			Application.Quit ();

	}

	// Keep settings between sessions
	void OnDisable()
	{
		PlayerPrefsSave ();
	}

	private void PlayerPrefsSave()
	{
		StringBuilder sb = new StringBuilder ();
		// InputManager writes its XML into the StringBuilder, which is stored as a single
		// PlayerPrefs string.
		InputSaverXML saver = new InputSaverXML (sb);
		InputManager.Save (saver);
		PlayerPrefs.SetString ("MyGame.InputConfig", sb.ToString ());
	}

	private void PlayerPrefsLoad()
	{
		if (PlayerPrefs.HasKey ("MyGame.InputConfig"))
		{
			string configuration = PlayerPrefs.GetString ("MyGame.InputConfig");
			
			using (TextReader reader = new StringReader (configuration)) 
			{
				InputLoaderXML loader = new InputLoaderXML (reader);
				InputManager.Load (loader);
			}
		}
	}

	public void Play()
	{
		EventManager.TriggerEvent ("Play");
	}

	public void PlayAd()
	{
		// The call does nothing unless the placement reports a video ready.
		if (placement.VideoIsReady)
			placement.PlayVideo (string.Empty);
	}

	public void WipeData()
	{
		// OnDisable saves the bindings again, so the input key reappears when this menu is
		// disabled.
		PlayerPrefs.DeleteAll ();
	}

	public void Quit()
	{
		Application.Quit ();
	}

	public void VRMode(bool choice)
	{
		Settings.instance.VRModee (choice);
	}

	public void Controller(bool choice)
	{
		Settings.instance.Controller (choice);
	}

	public void Distortion(bool choice)
	{
		Settings.instance.Distortion (choice);
	}

	public void ShowBody(bool choice)
	{
		Settings.instance.ShowBody (choice);
	}

}
