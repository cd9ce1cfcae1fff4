/*
 * Writes a variable's value to DebugConsole at the chosen log level, with an optional prefix, then
 * finishes at once.
 */
using UnityEngine;
using System;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Debug)]
	[Tooltip("Debug logs to the screen instead of the console.")]
	public class ConsoleDebugLogPlayMaker : FsmStateAction
	{

		[Tooltip("Info, Warning, or Error.")]
		[RequiredField]
		public LogLevel LogLevel;

		[Tooltip("Variable to debug")]
		[RequiredField]
		public FsmVar info;

		[Tooltip("Optional Prefix")]
		public FsmString optionalPrefix;

		public override void Reset()
		{
		}
		
		public override void OnEnter()
		{
			// The prefix is joined with no separator, so prefix "HP:" and value 5 log as "HP:5";
			// the level is passed as its enum name.
			if( optionalPrefix != null && !String.IsNullOrEmpty(optionalPrefix.Value)) {
				DebugConsole.Log( optionalPrefix.Value + info.GetValue().ToString(), LogLevel.ToString());
			} else {
				DebugConsole.Log( info.GetValue().ToString(), LogLevel.ToString());
			}
			Finish();
		}
	}
}
