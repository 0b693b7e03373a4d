/*
 * Adds completion to a message. Callers either send it with callbacks, or block in Send(float)
 * until Complete sets the event or the wait lapses. Complete stores the response, runs the
 * completer, and posts the callback to the main thread, choosing the error callback when one was
 * given and the response has an "error" key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;

namespace BeldeTec.Core
{
	public class BeldeTecRequest : BeldeTecObject
	{
		private BeldeTecObject _response;
		private Action<BeldeTecObject> _callback;
		private Action<BeldeTecObject> _errorCallback;
		private Action<BeldeTecObject> _completer;

		private AutoResetEvent _completeEvent = new AutoResetEvent(false);

		public BeldeTecRequest(IDictionary<string, object> data): base(data)
		{
			
		}

		public BeldeTecRequest(string requestType) : base(requestType)
		{
		}

		internal long CancelTicks { get; set; }
		internal long WaitForResponseTicks { get; set; }

		internal void Complete(BeldeTecObject response)
		{
			_response = response;
			_completeEvent.Set();
			if (_completer != null)
			{
				_completer(response);
			}

			if (_callback == null)
			{
				return;
			}
			BeldeTecApi.Platform.ExecuteOnMainThread(() =>
			{
				try
				{
					if (_errorCallback != null && response.ContainsKey("error"))
					{
						_errorCallback(response);
					}
					else {
						_callback(response);
					}
				}
				catch (Exception e)
				{
					Debug.LogError(e);
				}
			});
		}

		public void Send(Action<BeldeTecObject> callback)
		{
			Send(callback, BeldeTecApi.Platform.RequestTimeoutSeconds);
		}

		public void Send(Action<BeldeTecObject> callback, float timeoutSeconds)
		{
			_callback = callback;
			CancelTicks = DateTime.Now.AddSeconds(timeoutSeconds).Ticks;
			WaitForResponseTicks = DateTime.Now.AddSeconds(timeoutSeconds).Ticks;
			BeldeTecApi.Send(this);
		}

		public void Send(Action<BeldeTecObject> successCallback, Action<BeldeTecObject> errorCallback, float timeoutSeconds)
		{
			_callback = successCallback;
			_errorCallback = errorCallback;
			CancelTicks = DateTime.Now.AddSeconds(timeoutSeconds).Ticks;
			WaitForResponseTicks = DateTime.Now.AddSeconds(timeoutSeconds).Ticks;
			BeldeTecApi.Send(this);
		}

		public void Send(Action<BeldeTecObject> successCallback, Action<BeldeTecObject> errorCallback)
		{
			Send(successCallback, errorCallback, BeldeTecApi.Platform.RequestTimeoutSeconds);
		}

		public BeldeTecObject Send(float timeoutSeconds = 0)
		{
			// Values below 1 fall back to the platform timeout. This only sets the wait: deadlines
			// stay unset, so BeldeTecApi.Send gives them the platform timeout.
			if (timeoutSeconds < 1)
			{
				timeoutSeconds = BeldeTecApi.Platform.RequestTimeoutSeconds;
			}
			BeldeTecApi.Send(this);
			// Waits one second past the timeout, for example 5 seconds waits 6000 ms, and returns
			// null if nothing completed.
			_completeEvent.WaitOne(Mathf.RoundToInt((timeoutSeconds + 1) * 1000));
			return _response;
		}
	}
}
