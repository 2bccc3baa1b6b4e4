/*
 * Event data that hands a Patcher reference to handlers through a public field.
 */
using System;

namespace Valdemex.Update
{
	public class PatcherStateChangeCallbackArgs : EventArgs
	{
		public Patcher patcher;

		public PatcherStateChangeCallbackArgs(Patcher patcher)
		{
			this.patcher = patcher;
		}
	}
}
