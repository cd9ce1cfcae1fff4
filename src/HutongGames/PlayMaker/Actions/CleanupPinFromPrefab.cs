/*
 * PlayMaker action that asks the PinningManager singleton to clean up the pin from its prefab,
 * then finishes. When no instance exists it logs an error and finishes without doing anything.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.ParticleSystem)]
	[Tooltip("Plays or stops the particle system")]
    public class CleanupPinFromPrefab : FsmStateAction
	{
		public CleanupPinFromPrefab()
		{
        }

		public override void Reset()
		{
        }

        public override void OnEnter()
        {
            if (PinningManager.Instance == null)
            {
                Logger.LogError(this, "No PinningManager Instance");
                Finish();
                return;
            }

            PinningManager.Instance.CleanupPinFromPrefab();
            Finish();
        }
    }
}
