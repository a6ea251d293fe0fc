/*
 * Converts a BackgroundExecutionMode to the ExecutionMode member of the same name; either
 * recognised value maps across directly and any other value throws ArgumentOutOfRangeException.
 */
using System;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
	public static class ExecutionModeExtensions
	{
		public static ExecutionMode ToExecutionMode(this BackgroundExecutionMode bgExecMode)
		{
			switch (bgExecMode)
			{
				case BackgroundExecutionMode.BackgroundTransaction:
					return ExecutionMode.BackgroundTransaction;

				case BackgroundExecutionMode.Background:
					return ExecutionMode.Background;

				default:
					throw new ArgumentOutOfRangeException(nameof(bgExecMode), bgExecMode, null);
			}
		}
	}
}
