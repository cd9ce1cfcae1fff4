/*
 * Exports a GameObject and its children to an STL file inside an "STL" folder under the persistent
 * data path. The folder is created if absent, the full path is stored in OutputFilePath, and a
 * transform built from the given position, rotation and scale is passed to the exporter along with
 * the ASCII or binary choice.
 */
using UnityEngine;
using System.IO;
using HutongGames.PlayMaker;
using System;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// This will create a STL file in the persistent storage directory.
	/// </summary>
	[ActionCategory(ActionCategory.File)]
	[Tooltip("Generates an STL file from a GameObject and Children")]
	public class GenerateSTLFile : FsmStateAction
	{
		[RequiredField]
		public FsmGameObject _gameObject;

		[RequiredField]
		public FsmBool useAscii;

		[RequiredField]
		public FsmString Filename;

		[RequiredField]
		public FsmVector3 InitTransformPosition;

		[RequiredField]
		public FsmQuaternion InitTransformRotation;

		[RequiredField]
		public FsmVector3 InitTransformScale;

		[UIHint(UIHint.Variable)]
		public FsmString OutputFilePath;

		public override void Reset()
		{
			_gameObject.Value = null;
			useAscii.Value = false;
			Filename.Value =String.Empty;
			InitTransformPosition.Value = Vector3.zero;
			InitTransformRotation.Value = Quaternion.identity;
			InitTransformScale.Value = Vector3.one;
			OutputFilePath.Value = String.Empty;
		}

		public override void OnEnter()
		{
			//create directory

			string stlDir = Path.Combine(Application.persistentDataPath, "STL");

			if (!Directory.Exists(stlDir))
			{
				Directory.CreateDirectory(stlDir);
			}

			// The path is stored before export, so it is set even if export fails; Path.Combine
			// returns Filename unchanged when it is an absolute path.
			OutputFilePath.Value = Path.Combine(stlDir, Filename.Value);
				
			var success = STL.Export(_gameObject.Value, OutputFilePath.Value, Matrix4x4.TRS(InitTransformPosition.Value, InitTransformRotation.Value, InitTransformScale.Value), useAscii.Value);
			if (success)
			{
				Debug.Log("Exported object to STL file." + Environment.NewLine + OutputFilePath.Value);
			}

			Finish();
		}
	}
}
