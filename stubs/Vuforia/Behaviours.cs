// Stand-in for Vuforia's trackable behaviours, their event handlers and the abstract behaviours the app subclasses.
using System.Collections.Generic;
using UnityEngine;
using Vuforia.StandIn;

namespace Vuforia
{
	public interface ITrackableEventHandler
	{
		void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
	}

	public abstract class TrackableBehaviour : MonoBehaviour
	{
		/// <summary>
		/// Vuforia's Status also has UNKNOWN (0) and UNDEFINED (1), which this stub leaves out.
		/// </summary>
		public enum Status { NOT_FOUND = -1, DETECTED = 2, TRACKED = 3, EXTENDED_TRACKED = 4 }

		internal Target target;
		readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();

		public Status CurrentStatus { get; private set; } = Status.NOT_FOUND;
		public string TrackableName => target?.Name;
		public Trackable Trackable => target;

		// As in Vuforia, a new handler hears the current status at once.
		public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
		{
			handlers.Add(handler);
			CameraFeed.Safely(() => handler.OnTrackableStateChanged(CurrentStatus, CurrentStatus));
		}


		internal void SetStatus(Status status)
		{
			Status previous = CurrentStatus;
			if (previous == status)
				return;
			CurrentStatus = status;
			foreach (var handler in handlers.ToArray())
				if (!(handler is Object o) || o != null)
					CameraFeed.Safely(() => handler.OnTrackableStateChanged(previous, status));
		}
	}

	public abstract class ImageTargetAbstractBehaviour : TrackableBehaviour
	{
		public ImageTarget ImageTarget => target as ImageTarget;
		public Vector2 GetSize() => new Vector2(target.max.x - target.min.x, target.max.z - target.min.z);
	}

	public abstract class MultiTargetAbstractBehaviour : TrackableBehaviour
	{
		public MultiTarget MultiTarget => target as MultiTarget;
	}

	public class MultiTargetBehaviour : MultiTargetAbstractBehaviour { }

	public abstract class CylinderTargetAbstractBehaviour : TrackableBehaviour { }

	public abstract class CloudRecoAbstractBehaviour : MonoBehaviour { }

	public abstract class HideExcessAreaAbstractBehaviour : MonoBehaviour { }

	// Shows the camera frame: its renderer's material takes the frame as its main texture.
	public abstract class BackgroundPlaneAbstractBehaviour : MonoBehaviour
	{
		public void OnVideoBackgroundConfigChanged()
		{
			var r = GetComponent<Renderer>();
			if (r != null)
				r.material.mainTexture = CameraFeed.Frame;
		}
	}
}
