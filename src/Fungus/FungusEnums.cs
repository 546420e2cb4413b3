/*
 * Option lists used by Fungus components: modes for audio, calls, clicks, display, fading and
 * screens, comparison and assignment operators, directions, scopes and writer states.
 */
namespace Fungus
{
	/// <summary>
	/// Members carry no explicit values, so each enum here numbers from zero in declaration order;
	/// for example Beeps is 0 and SoundEffect is 1.
	/// </summary>
	public enum AudioMode
	{
		Beeps,
		SoundEffect
	}

	/// <summary>
	/// Inserting or reordering members shifts the integers of the members after them, which changes
	/// what any stored integer value maps back to.
	/// </summary>
	public enum CallMode
	{
		Stop,
		Continue,
		WaitUntilFinished
	}

	public enum ClickMode
	{
		Disabled,
		ClickAnywhere,
		ClickOnDialog,
		ClickOnButton
	}

	public enum CompareOperator
	{
		Equals,
		NotEquals,
		LessThan,
		GreaterThan,
		LessThanOrEquals,
		GreaterThanOrEquals
	}

	public enum ControlAudioType
	{
		PlayOnce,
		PlayLoop,
		PauseLoop,
		StopLoop,
		ChangeVolume
	}

	public enum DebugLogType
	{
		Info,
		Warning,
		Error
	}

	public enum DisplayType
	{
		None,
		Show,
		Hide,
		Replace,
		MoveToFront
	}

	public enum ExecutionState
	{
		Idle,
		Executing
	}

	public enum FacingDirection
	{
		None,
		Left,
		Right
	}

	public enum FadeMode
	{
		Alpha,
		Color
	}

	public enum FullscreenMode
	{
		Toggle,
		Fullscreen,
		Windowed
	}

	public enum FungusModuleOptions
	{
		UseGlobalVariables,
		UseFungusVariable,
		NoFungusModule
	}

	public enum InvokeType
	{
		Static,
		DynamicBoolean,
		DynamicInteger,
		DynamicFloat,
		DynamicString
	}

	public enum KeyPressType
	{
		KeyDown,
		KeyUp,
		KeyRepeat
	}

	public enum MessageTarget
	{
		SameFlowchart,
		AllFlowcharts
	}

	public enum PositionOffset
	{
		None,
		OffsetLeft,
		OffsetRight
	}

	public enum SetOperator
	{
		Assign,
		Negate,
		Add,
		Subtract,
		Multiply,
		Divide
	}

	public enum StageDisplayType
	{
		None,
		Show,
		Hide,
		Swap,
		MoveToFront,
		UndimAllPortraits,
		DimNonSpeakingPortraits
	}

	public enum TextColor
	{
		Default,
		SetVisible,
		SetAlpha,
		SetColor
	}

	public enum VariableScope
	{
		Private,
		Public
	}

	public enum WriterState
	{
		Invalid,
		Start,
		Pause,
		Resume,
		End
	}

	/// <summary>
	/// None comes first, so it takes the zero value of this axis choice.
	/// </summary>
	public enum iTweenAxis
	{
		None,
		X,
		Y,
		Z
	}
}
