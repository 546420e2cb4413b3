/*
 * Shows a debug log as a world-space text panel that follows an anchor object parented to the main
 * camera, and rebuilds that anchor on each scene load. The static AddMessageToQueue queues
 * messages. Each Update moves them into a newest-first history capped at maxNumberOfLines and
 * joins it into the child Text. The panel eases toward the anchor and turns so its forward points
 * away from the camera.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace Quarafen.Internal
{
	public class DebugUi : MasterSingleton<DebugUi>
	{
		/// <summary>
		/// The panel height per line in rect units, and the anchor's distance in front of the
		/// camera.
		/// </summary>
		const float LINE_HEIGHT = 32f;
		const float Z_DEPTH = 5f;

		public DebugUIAnchor anchorAt;
		public int maxNumberOfLines = 5;

		Camera _camera;
		RectTransform _rectTransform;
		List<string> _messageHistory = new List<string>();
		Text _textField;

		/// <summary>
		/// The anchor choice last applied; it is compared with anchorAt each frame so a change
		/// repositions the panel.
		/// </summary>
		DebugUIAnchor _anchorAt;

		/// <summary>
		/// Static, so messages can be queued before an instance exists; all of them wait for the
		/// next Update.
		/// </summary>
		static List<string> _messageQueue = new List<string>();

		Transform _anchorTransform;

		void Awake()
		{
			InitializeBase ();
		}

		protected override void Initialize()
		{
			_rectTransform = GetComponent<RectTransform>();
			_textField = transform.Find("Text").GetComponent<Text>();

			// Each scene load fetches the new main camera and creates a fresh anchor under it.
			SceneManager.sceneLoaded += (scene, mode) => 
			{
				HandleSceneLoaded();
			};

			InitializeInScene();
		}

		void InitializeInScene()
		{
			_camera = Camera.main;
			SetAnchor();
			SetPosition();
		}

		void HandleSceneLoaded()
		{
			InitializeInScene();
		}

		void Update()
		{
			UpdatePosition();
			UpdateText();
		}

		public static void AddMessageToQueue(string s)
		{
			_messageQueue.Add(s);
		}

		void UpdatePosition()
		{
			// A factor of deltaTime * 5 at 60 fps moves about 8% of the remaining distance each
			// frame.
			transform.position = Vector3.Lerp(transform.position, _anchorTransform.position, Time.deltaTime * 5f);
			transform.rotation = Quaternion.LookRotation(transform.position - _camera.transform.position);
		}

		void UpdateText()
		{
			if(_anchorAt != anchorAt)
			{
				_anchorAt = anchorAt;
				SetPosition();
			}

			while (_messageQueue.Count > 0)
			{
				// Inserting at index 0 puts the newest first: a queue of [a, b] leaves the history
				// as [b, a, ...].
				_messageHistory.Insert(0, _messageQueue[0]);
				_messageQueue.RemoveAt(0);
			}

			// The oldest lines are trimmed: with a maximum of 5 and 7 entries, diff is 2, and
			// indices 5 and 6 are removed.
			int diff = _messageHistory.Count - maxNumberOfLines;
			if (diff > 0)
			{
				_messageHistory.RemoveRange(maxNumberOfLines, diff);
			}

			string text = string.Empty;
			for (int i = 0; i < _messageHistory.Count; i++)
			{
				text += _messageHistory[i];
				if (i != _messageHistory.Count - 1)
				{
					text += "\n";
				}
			}
			_textField.text = text;
		}

		void SetAnchor()
		{
			Rect rect = _rectTransform.rect;
			// The panel height becomes lines times 32, so 5 lines give 160.
			_rectTransform.sizeDelta = new Vector2(rect.width, maxNumberOfLines * LINE_HEIGHT);

			// Each call creates a new anchor object under the current camera.
			Transform anchorTransform = new GameObject("DebugUI_Anchor").transform;
			anchorTransform.SetParent(_camera.transform);
			_anchorTransform = anchorTransform;
		}

		void SetPosition()
		{
			float height = _rectTransform.rect.height;
			// Scaled by 0.01, a height of 160 puts the upper or lower anchor 1.6 above or below
			// the camera's axis; other anchor values leave the anchor where it is.
			Vector3 upperPosition = Vector3.up * height * 0.01f;
			Vector3 lowerPosition = Vector3.up * -_rectTransform.rect.height * 0.01f;

			switch (anchorAt)
			{
				case DebugUIAnchor.UpperCenter:
					_anchorTransform.localPosition = new Vector3(0, upperPosition.y, Z_DEPTH);
					break;

				case DebugUIAnchor.MiddleCenter:
					_anchorTransform.localPosition = new Vector3(0, 0, Z_DEPTH);
					break;

				case DebugUIAnchor.BottomCenter:
					_anchorTransform.localPosition = new Vector3(0, lowerPosition.y, Z_DEPTH);
					break;
			}
		}

		
	}
}
