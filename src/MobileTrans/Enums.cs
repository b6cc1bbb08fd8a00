using System;

namespace MobileTrans
{
	public enum StepStates
	{
		Normal,
		Start,
		Loading,
		Loaded,
		Finish,
		Synchron,
		Failed
	}

	public enum DetialStepStates
	{
		Normal,
		Start,
		Loading,
		Finish,
		Failed,
		Cancelled,
		Converting,
		Uploading
	}

	public enum UpdateState
	{
		None,
		Loading,
		Loaded
	}

	public enum DeviceTypes
	{
		Source,
		Destination
	}

	public enum ConnectionPageType
	{
		Welcome,
		Connecting,
		Info,
		Error,
		Startup
	}

	public enum RecommendType
	{
		None,
		iOS,
		Android
	}

	/// <summary>
	/// Why the destination refused to save the messages (the error code of the SMS save).
	/// </summary>
	public enum SMSErrorCode
	{
		None,
		SMSFull,
		MMS,
		AccessDenied
	}

	public delegate void StateChangedHandler(object sender, ItemChangedEventArgs e);

	public delegate void iTunesDBErrorHandler(object sender, iTunesDBErrorEventArgs e);
}
