/*
 * Holds player options (VR mode, controller, distortion, body visibility), loads them from
 * PlayerPrefs in Awake, and exposes them through a static instance that survives scene loads. Each
 * setter updates its field and stores 1 or 0 under a matching key, so the choice is read back on
 * the next Awake.
 */
using UnityEngine;

public class Settings : MonoBehaviour {

    //global to all scenes
    public static Settings instance;
    public bool controller;
    public bool distortion;
    public bool showBody;
    public bool devMode;
    public bool VRMode = true;

    /// <summary>
    /// With devMode on, every field keeps its Inspector value and PlayerPrefs is not read.
    /// Otherwise -1 is the missing-key default: a stored 1 gives true, and any other stored number
    /// gives false.
    /// </summary>
    void Awake() {
        //test in editor
        if (!devMode) {
            //VR Mode
            if (PlayerPrefs.GetInt("VRMode", -1) != -1)
            {
                //pressed other key
                if (PlayerPrefs.GetInt("VRMode") == 1)
                {
                    VRMode = true;
                }
                else {
                    VRMode = false;
                }
            }
            else if (PlayerPrefs.GetInt("VRMode", -1) == -1)
            {
                //not yet pressed
                VRMode = true;
            }

            // Unlike VRMode, which falls back to true, a missing controller, distortion or
            // showBody key leaves the field at its Inspector value.
            if (PlayerPrefs.GetInt("controller", -1) != -1) {
                //pressed
                if (PlayerPrefs.GetInt("controller") == 1)
                {
                    controller = true;
                }
                else {
                    controller = false;
                }
            }
            if (PlayerPrefs.GetInt("distortion", -1) != -1)
            {
                //pressed
                if (PlayerPrefs.GetInt("distortion") == 1)
                {
                    distortion = true;
                }
                else {
                    distortion = false;
                }
            }
            if (PlayerPrefs.GetInt("showBody", -1) != -1)
            {
                //pressed
                if (PlayerPrefs.GetInt("showBody") == 1)
                {
                    showBody = true;
                }
                else
                {
                    showBody = false;
                }
            }
        }
        
        
        // Assigned after loading, and also when devMode skips loading.
        instance = this;
    }

    void Start() {
        // Keeps this object alive across scene loads so that instance stays valid.
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Stores 1 or 0 because PlayerPrefs holds only int, float and string values.
    /// </summary>
    public void VRModee(bool choice)
    {
        VRMode = choice;
        if (choice)
        {
            PlayerPrefs.SetInt("VRMode", 1);
        }
        else {
            PlayerPrefs.SetInt("VRMode", 0);
        }
    }

    public void Controller(bool choice) {
        controller = choice;
        if (choice)
        {
            PlayerPrefs.SetInt("controller", 1);
        }
        else {
            PlayerPrefs.SetInt("controller", 0);
        }
    }

    public void Distortion(bool choice) {
        distortion = choice;
        if (choice)
        {
            PlayerPrefs.SetInt("distortion", 1);
        }
        else {
            PlayerPrefs.SetInt("distortion", 0);
        }
    }
    public void ShowBody(bool choice)
    {
        showBody = choice;
        if (choice)
        {
            PlayerPrefs.SetInt("showBody", 1);
        }
        else
        {
            PlayerPrefs.SetInt("showBody", 0);
        }
    }
}
