using UnityEngine;

namespace Fungus
{
	/// <summary>
	/// Interface for recieving notification events from the typewriter. Must be added to the same game object as the TypewriterEffect.
	/// </summary>
	public interface IWriterListener
	{
		/// <summary>
		/// The player has tapped to continue while the text is animating.
		/// </summary>
		void OnInput();

		/// <summary>
		/// The typewriter effect has started.
		/// <param name="audioClip">The voice audio clip to be played during the dialog.</param>
		/// </summary>
		void OnStart(AudioClip audioClip);

		/// <summary>
		/// This typewriter effect has paused mid write
		/// </summary>
		void OnPause();

		/// <summary>
		/// This typewriter effect has resumed after being paused
		/// </summary>
		void OnResume();

		/// <summary>
		/// The typewriter effect has ended. This is either as a result of the text finishing normally or the writer being skipped.
		/// <param name="stopAudio">If set to true, the voice audio clip should be stopped</param>
		/// </summary>
		void OnEnd(bool stopAudio);

		/// <summary>
		/// A new glyph has been displayed in the typewriter text.
		/// </summary>
		void OnGlyph();

		/// <summary>
		/// Set the typewriters voiceOver.
		/// </summary>
		/// <param name="voiceOverClip">The voice audio clip to be played during the dialog.</param>
		void OnVoiceover(AudioClip voiceOverClip);
	}
}
