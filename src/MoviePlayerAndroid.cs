/*
 * Empty MonoBehaviour whose Start and Update hooks do nothing.
 */
using UnityEngine;

public class MoviePlayerAndroid : MonoBehaviour 
{
	
	void Start () 
	{

	}
	
	void Update () 
	{
	
	}
}
