/*
 * Tests a path with File.Exists, stores the result in an optional bool variable and fires the
 * matching event, either once on entry or again every frame when everyFrame is set.
 */
using UnityEngine;
using System.IO;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.File)]
	[Tooltip("Checks Whether a File Exists")]
	public class CheckFileExists : FsmStateAction
	{
		[RequiredField]
		public FsmString filename;
		
		[UIHint(UIHint.Variable)]
		public FsmBool DoesExist;
		public FsmEvent ExistsEvent;
		public FsmEvent DoesNotExistEvent;
		
		public bool everyFrame;

		public override void Reset()
		{
			filename = null;
			DoesExist = null;
			ExistsEvent = null;
			DoesNotExistEvent = null;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			checkFileExists ();

			if (!everyFrame)
			{
				Finish ();
			}
		}
		
		public override void OnUpdate()
		{
			checkFileExists ();
		}

		private void checkFileExists()
		{
			// File.Exists returns false rather than throwing for a null, empty or malformed path,
			// so those cases take the DoesNotExistEvent branch.
			var doesExist = System.IO.File.Exists (filename.Value);

			if (DoesExist != null) 
			{
				DoesExist.Value = doesExist;
			}

			if (doesExist && ExistsEvent != null)
			{
				Fsm.Event (ExistsEvent);
			}

			if (!doesExist && DoesNotExistEvent != null)
			{
				Fsm.Event(DoesNotExistEvent);
			}
		}
	}
}
