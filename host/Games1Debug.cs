// TEMP debug
using UnityEngine;
using UnityEngine.StandIn;
namespace Host
{
	public static class Games1Debug
	{
		static int n;
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Init()
		{
			if (System.Environment.GetEnvironmentVariable("G1DEBUG") == null) return;
			Engine.FrameStarted += () =>
			{
				var s = Object.FindObjectOfType<MurphyFenceGameScene>();
				if (s == null || s.CurrentState != MurphyFenceGameScene.FenceGameState.Playing) return;
				if (n++ % 3 != 0) return;
				var a = s.murphy.murphyCharacter.GetComponent<Animator>();
				System.Console.WriteLine($"T {Time.timeSinceLevelLoad:F2} pos {s.fence.FencePosition:F2} part {s.fence.GetCurrentFencePart().fencePartInfo.partType} spd {s.murphy.Speed:F2} jump {s.murphy.IsJumping()} lives {s.LivesLeft} tok {s.TokensCollected} y {s.murphy.transform.localPosition.y:F2}");
			};
		}
	}
}
