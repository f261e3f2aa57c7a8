/*
 * Wraps a result value with error details so service calls can report failure without throwing. A
 * new instance starts error-free. AddError sets HasError along with the message and stack trace,
 * and Initialize stores the value.
 */
using System;

using Shared.Constants;

namespace Shared.Communication
{
	/// <summary>
	/// Class represents a return type with the ability to indicate error information.
	/// </summary>
	public class ServiceReturnObject<T>
	{
		public bool HasError { get; set; }

		public bool OutlookExited { get; set; }

		public string ErrorString { get; set; }

		public string StackTrace { get; set; }

		public Exception Exception { get; set; }

		public T Value { get; set; }

		public ServiceReturnObject()
		{
			this.HasError = false;
			this.OutlookExited = false;
			this.ErrorString = string.Empty;
			this.Exception = null;
		}

		public void Initialize(T value)
		{
			this.Value = value;
		}

		public void AddError(string error, string stackTrace = "")
		{
			this.HasError = true;
			this.ErrorString = error;
			this.StackTrace = stackTrace;
		}
	}
}
