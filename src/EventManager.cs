/*
 * Keeps one multicast delegate per event name. GameManager subscribes Play and GameOver here and
 * raises GameOver itself. A listener added twice runs twice.
 */
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// Listeners by event name; TriggerEvent calls every listener of that name.
/// </summary>
public static class EventManager
{
	private static Dictionary<string, UnityAction> eventDictionary = new Dictionary<string, UnityAction>();

	public static void StartListening(string eventName, UnityAction listener)
	{
		UnityAction current;
		eventDictionary.TryGetValue(eventName, out current);
		// A missing name gives null, and null plus a listener is just that listener.
		eventDictionary[eventName] = current + listener;
	}

	public static void StopListening(string eventName, UnityAction listener)
	{
		UnityAction current;
		if (eventDictionary.TryGetValue(eventName, out current))
			eventDictionary[eventName] = current - listener;
	}

	public static void TriggerEvent(string eventName)
	{
		UnityAction current;
		// Removing the last listener leaves a null entry behind, hence the null check.
		if (eventDictionary.TryGetValue(eventName, out current) && current != null)
			current();
	}
}
