/*
 * Event data carrying a running or stopped state, fixed at construction.
 */
using System;

namespace JalbeTor.Warraider
{
	public class RunnableEventArgs : EventArgs
	{
		public bool IsRunning { get; }

		public RunnableEventArgs(bool isRunning)
		{
			IsRunning = isRunning;
		}
	}
}
