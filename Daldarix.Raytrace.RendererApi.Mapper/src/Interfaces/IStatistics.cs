namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using System;
  
	using System.ComponentModel;
	using Daldarix.Common.Base.Exceptions;
	using Daldarix.Common.Base.Renderer;

	/// <summary>
	/// Provides a status interface and general helper methods for the use of the RendererdriverImpl.
	/// Acts as both a reciever and provider for not terribly well defined statistics to auto render cycles.
	/// Ensures all calculations occur on regular occurences.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IStatistics : INotifyPropertyChanged
	{
		/// <summary>
		/// Defines interface to Pass Renderer related information to relative Api/ Studio level
		/// a Log []console type capacity to let the user see what's going on.
		/// </summary>
		event EventHandler<LogEventArgs> LogMessage;

		/// <summary>
		/// Total Number of renders since last restart
		/// </summary>
		int Passes { get; }

		/// <summary>
		/// Total number of frames
		/// </summary>
		int TotalFrames { get; }

		/// <summary>
		/// Amount of frames since the last restart
		/// </summary>
		int FrameSinceLastRestart { get; }

		/// <summary>
		/// wether or not the frame is still in the process of rendering
		/// </summary>
		bool FrameComplete { get; }

		/// <summary>
		/// is this frame finished, ready to be boiled on down and rendered to the raster image inpainted.
		/// </summary>
		bool FrameValid { get; set; }

		/// <summary>
		/// when the last restart occurred.
		/// </summary>
		DateTime TimeOfLastRestart { get; }

		/// <summary>
		/// how long the last frame took
		/// </summary>
		TimeSpan LastFrameDuration { get; }

		/// <summary>
		/// provides the average frequency of frame production
		/// </summary>
		float FramesPerSecond { get; }

		/// <summary>
		/// provides the average frequency of raster frame production
		/// </summary>
		float RasterFramesPerSecond { get; }

		/// <summary>
		/// Property to set an exception that occurred, which gets shipped along in the event.
		/// </summary>
		RendererException Exception { get; set; }

		/// <summary>
		/// Property to set the Status Message
		/// </summary>
		string Status { get; set; }

		/// <summary>
		/// Property to track the status of the project bridge upload so the UI can represent the progress
		/// </summary>
		RenderProgressEventArgs.BridgeUploadStateEnum BridgeUploadState { get; set; }

		/// <summary>
		/// Property to track the total number of bytes to send to the cloud bridge, to discern the progress.
		/// </summary>
		int BridgeUploadTotalBytesToSend { get; set; }

		/// <summary>
		/// keeps track of the number bytes that has been uploaded to the bridge
		/// </summary>
		int BridgeUploadTotalBytesSent { get; set; }

		/// <summary>
		/// Property to track connection status for frame collector socket connection (start frame port or finish frame port) 
		/// </summary>
		ConnectionStatus ConnectionStatus { get; set; }

		/// <summary>
		/// Overide the Time based approach because luxvr I think is returning bad data
		///
		/// if Value is less than 0 The value will overridden with time based method, this Value is 
		/// passed to renderer when the Evaluate function is called.
		/// and is provided by the renderer driver which surprisingly has
		/// adequate exposure to this programming interface, to provide
		/// overridden batch counting to progress driver.
		///
		/// 	EX: LuxVR
		/// </summary>
		float Progress { get; set; }

		/// <summary>
		/// Stop and clear all statistics and get ready for the next frame
		/// </summary>
		void Restart();

		/// <summary>
		/// Starts our frame counter again
		/// </summary>
		void FrameStarted();

		/// <summary>
		/// Causes an update on our frame completion.....updating a bunch of crap
		/// </summary>
		/// <param name="totalpasses">how many passes thus far</param>
		/// <param name="complete">if the frame is done</param>
		void FrameUpdate(int totalpasses, bool complete);

		/// <summary>
		/// Lets our frame rate averager know we drew another frame
		/// </summary>
		void RasterFrameDrawn();

		/// <summary>
		/// Provides for those fancy and not so fancy estimations depending on  frame frequency
		/// bool whether it's live and we render the frame again or an estimate based on first.
		/// </summary>
		/// <param name="frames">Something like 1 million or 2.5 million or 20 million or what ever</param>
		/// <returns>the time it will take (supposedly) to render this many frames</returns>
		TimeSpan TimeUntilFrameCount(int frames);

		/// <summary>
		/// Passes all messages to log that's too bad
		/// </summary>
		/// <param name="message">the string to pass as a message</param>
		void Message(string message);

		/// <summary>
		/// Passes all messages to log that's too bad
		/// </summary>
		/// <param name="message">the string to pass as a message with level</param>
		void Message(LogEventArgs message);
	}
}
