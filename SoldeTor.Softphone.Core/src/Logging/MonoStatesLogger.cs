/*
 * Prefixes each non-blank state-machine log message so that it reads StateMachine: MonoState:
 * followed by the text.
 */
using System.Runtime.CompilerServices;
using CALBEREL.SoldeTor.Logging;

namespace SoldeTor.Softphone.Core.Logging
{
	internal class MonoStatesLogger : StateMachineLogger
	{
		public MonoStatesLogger(ILogWithLevel logger) : base(logger)
		{
		}

		protected override string OnBuildMessage(string source)
		{
			return base.OnBuildMessage("MonoState: " + source);
		}
	}
}
