/*
 * Calls a callback every interval milliseconds from a System.Timers.Timer until Stop. Because both
 * paths lock the timer, Stop waits for a running callback to finish.
 */
using System;
using System.Threading;
using UnityEngine;

namespace BeldeTec.Core
{
	public class BeldeTecTimer
	{
		System.Timers.Timer _timer;
		Action _callback;
		public BeldeTecTimer(float interval, Action callback)
		{
			_callback = callback;
			_timer = new System.Timers.Timer(interval);
			_timer.Elapsed += _timer_Elapsed;
			_timer.AutoReset = true;
			_timer.Start();
		}

		void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			lock (_timer)
			{
				_callback();
			}
		}

		public void Trigger()
		{
		}

		public void Stop()
		{
			lock (_timer)
			{
				_timer.Stop();
			}
		}
	}
}
