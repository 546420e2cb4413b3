using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Counts the parts brought back to the tent; the fourth ends the game. The menu's Play loads the
/// game scene and GameOver loads the menu. The first manager lasts across scenes; a copy in a later
/// scene removes itself.
/// </summary>
public class GameManager : MonoBehaviour {

	public static GameManager instance;
	public int partsToCollect = 4;
	public int partsCollected;

	void Awake()
	{
		if (instance != null && instance != this)
		{
			Destroy (gameObject);
			return;
		}

		instance = this;
		DontDestroyOnLoad (gameObject);
		EventManager.StartListening ("Play", Play);
		EventManager.StartListening ("GameOver", GameOver);
	}

	void OnDestroy()
	{
		if (instance != this)
			return;

		EventManager.StopListening ("Play", Play);
		EventManager.StopListening ("GameOver", GameOver);
		instance = null;
	}

	public void PartCollected()
	{
		partsCollected++;
		if (partsCollected >= partsToCollect)
			EventManager.TriggerEvent ("GameOver");
	}

	void Play()
	{
		partsCollected = 0;
		SceneManager.LoadScene (1);
	}

	void GameOver()
	{
		SceneManager.LoadScene (0);
	}
}
