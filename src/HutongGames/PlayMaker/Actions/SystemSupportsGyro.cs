/*
 * Writes SystemInfo.supportsGyroscope into a bool variable, skipping the write when none is
 * assigned, and then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory (ActionCategory.RenderTexture)]
	[Tooltip("Does the System Support a Gyro")]
	public class SystemSupportsGyro : FsmStateAction {
		
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmBool SupportsGyro;
		
		public SystemSupportsGyro()
		{
		}

		public override void OnEnter ()
		{
			if (SupportsGyro != null)
			{
				SupportsGyro.Value = SystemInfo.supportsGyroscope;
			}
			Finish ();
		}
	}
}
