/*
 * PlayMaker action that turns particle emission on or off for the first ParticleSystem found on
 * ownerGO or its children, then finishes. If the object or the system is missing, it skips the
 * change without reporting anything.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.ParticleSystem)]
	[Tooltip("Sets whether a particle system is emitting or not")]
    public class EnableParticleEmission : FsmStateAction
	{
        public FsmGameObject ownerGO;
        public bool enableEmission;

		public EnableParticleEmission()
		{
        }

		public override void Reset()
		{
			ownerGO = null;
			enableEmission = false;
        }

        public override void OnEnter()
        {
			ParticleSystem ps = null;
			if( ownerGO.Value != null )
			{
                // GetComponentInChildren checks the object itself before its children and, by
                // default, ignores inactive ones.
                ps = ownerGO.Value.GetComponentInChildren<ParticleSystem>();
			}

			if( ps != null )
			{
				ps.enableEmission = enableEmission;
			}

			Finish();
        }
    }
}
