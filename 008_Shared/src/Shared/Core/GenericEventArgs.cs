/*
 * Event arguments carrying one typed value, given at construction and settable afterwards.
 */
using System;

namespace Shared.Core
{
	public class GenericEventArgs<T> : EventArgs
	{
		public T Item
		{
			get;
			set;
		}

		public GenericEventArgs(T item)
		{
			this.Item = item;
		}
	}
}
