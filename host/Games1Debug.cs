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
				var rb = Object.FindObjectOfType<Bumblebee.RoadBumblebee>();
				if (rb != null && rb.game.CurrentGameState == Bumblebee.RoadMinigame.GameState.Running && n++ % 3 == 0)
					System.Console.WriteLine($"B {Time.timeSinceLevelLoad:F2} world {rb.transform.parent.position} {rb.transform.parent.lossyScale} {rb.transform.parent.rotation.eulerAngles} pos {rb.transform.localPosition} v {rb.GetComponent<Rigidbody>().velocity} jump {typeof(Bumblebee.RoadBumblebee).GetField("canJump", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).GetValue(rb)}");
				if (rb != null && n == 4) foreach (var c in Object.FindObjectsOfType<Collider>()) if (c.enabled && c.bounds.Intersects(new Bounds(new Vector3(6f,0.4f,0f), new Vector3(14f,1.2f,1f)))) System.Console.WriteLine("C " + c.gameObject.name + " " + c.transform.parent?.name + " " + c.bounds + " trig " + c.isTrigger + " layer " + c.gameObject.layer);
				var bb = Object.FindObjectOfType<Bumblebee.BeachBumblebee>();
				if (bb != null && bb.game.CurrentGameState == Bumblebee.BeachMinigame.GameState.Running && n++ % 6 == 0)
					System.Console.WriteLine($"S {Time.timeSinceLevelLoad:F2} pos {bb.transform.localPosition} spd {bb.forwardSpeed} left {bb.onLeft}");
				var s = Object.FindObjectOfType<MurphyFenceGameScene>();
				if (s == null || s.CurrentState != MurphyFenceGameScene.FenceGameState.Playing) return;
				if (n++ % 3 != 0) return;
				var a = s.murphy.murphyCharacter.GetComponent<Animator>();
				System.Console.WriteLine($"T {Time.timeSinceLevelLoad:F2} pos {s.fence.FencePosition:F2} part {s.fence.GetCurrentFencePart().fencePartInfo.partType} spd {s.murphy.Speed:F2} jump {s.murphy.IsJumping()} lives {s.LivesLeft} tok {s.TokensCollected} y {s.murphy.transform.localPosition.y:F2}");
			};
		}
	}
}
