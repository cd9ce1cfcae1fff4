// Stand-in for the on-screen DebugConsole: messages go to the log (the colour is not shown).
using UnityEngine;

public static class DebugConsole
{
	public static void Log(string message, string color) { Debug.Log(message); }
}
