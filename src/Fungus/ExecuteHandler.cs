using System;
using UnityEngine;

namespace Fungus
{
	[Serializable]
	public class ExecuteHandler : MonoBehaviour
	{
		// frames before execution will occur
		public int UpdateExecuteStartOnFrame = 0; 
		public int UpdateExecuteRepeatFrequency = 1;
		public bool UpdateExecuteRepeat = false;
		public float TimeExecuteStartAfter = 0f;
		public float TimeExecuteRepeatFrequency = 0.1f;
		public bool TimeExecuteRepeat = false;

		private int updateFrameCount = 0;
		private float timeCounter;

		/// <summary>
		/// Increases each time an entry fires, so callers can compare values to detect a new
		/// execution.
		/// </summary>
		private ulong OperationId = 0;

		public ulong GetOperationId()
		{
			return OperationId;
		}

		/// <summary>
		/// Connect with generic
		/// </summary>
		public void EndExecution()
		{
			Destroy(this);
		}

		/// <summary>
		/// True with the defaults (1 + 0 ≠ 0). A time trigger that fired without repeat sets
		/// TimeExecuteStartAfter to -1, which also makes this true.
		/// </summary>
		public bool IsUpdateBasedExecution()
		{
			// Condition to return execution.
			return -1 == TimeExecuteStartAfter || UpdateExecuteRepeatFrequency + UpdateExecuteStartOnFrame != 0;
		}

		public bool HandleUpdateBasedEntry()
		{
			updateFrameCount++;

			// Example: with StartOnFrame 3 and no repeat, only frame 3 passes; with repeat, frames
			// 3, 6, 9 and so on pass.
			if (UpdateExecuteStartOnFrame != 0)
			{
				if (!(updateFrameCount == UpdateExecuteStartOnFrame ||
					UpdateExecuteRepeat && updateFrameCount % UpdateExecuteStartOnFrame == 0))
					return false;
			}

			if (UpdateExecuteRepeatFrequency != 0)
			{
				if (UpdateExecuteRepeat == false)
				{
					// Destroy takes effect after the current frame, so this call still returns
					// true and bumps OperationId.
					if (updateFrameCount >= UpdateExecuteRepeatFrequency)
						EndExecution(); // done with handler
				}
				else
				{
					if (updateFrameCount % UpdateExecuteRepeatFrequency != 0)
						return false;
				}
			}

			// Update execution
			OperationId = OperationId + 1;

			return true;
		}

		public bool HandleTimeBasedEntry(float delta)
		{
			bool result = false;

			timeCounter += delta;

			// If no time has accumulated, nothing fires and the handler stays alive.
			if (timeCounter != 0)
			{
				if (TimeExecuteStartAfter != 0)
				{
					if (TimeExecuteStartAfter <= timeCounter)
					{
						result |= true;

						if (!TimeExecuteRepeat)
							TimeExecuteStartAfter = -1; // Special case to clear MonoBehavior trigger.

						// Update execution
						OperationId = OperationId + 1;
					}
				}

				if (TimeExecuteRepeatFrequency != 0)
				{
					if (TimeExecuteRepeat == false)
					{
						// A start time still to come keeps the handler alive until it has fired.
						if (timeCounter >= TimeExecuteRepeatFrequency && TimeExecuteStartAfter <= 0)
						{
							EndExecution(); // done with handler
						}
					}
					else
					{
						// Fires on each frame whose delta carries the counter past a multiple of
						// the frequency.
						if (Math.Floor(timeCounter / TimeExecuteRepeatFrequency) > Math.Floor((timeCounter - delta) / TimeExecuteRepeatFrequency))
						{
							result |= true;
							// Update execution
							OperationId = OperationId + 1;
						}
					}
				}
			}

			return result;
		}
	}
}
