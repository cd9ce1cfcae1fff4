// Stand-in for Vuforia's trackers and data sets: the dataset XML's image and multi targets become trackables with behaviours.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Vuforia
{
	public interface Trackable
	{
		int ID { get; }
	}

	public interface ObjectTarget : Trackable
	{
		bool StartExtendedTracking();
		bool StopExtendedTracking();
	}

	public interface ImageTarget : ObjectTarget { }

	public interface MultiTarget : ObjectTarget { }

	// A target's extent in its behaviour's local space: the page lies in the x-z plane, its top edge towards +z.
	internal class Target : ObjectTarget
	{
		static int nextId;
		internal readonly DataSet dataSet;
		internal readonly Vector3 min, max;

		internal Target(DataSet dataSet, string name, Vector3 min, Vector3 max)
		{
			this.dataSet = dataSet;
			Name = name;
			ID = ++nextId;
			this.min = min;
			this.max = max;
		}

		public string Name { get; }
		public int ID { get; }
		/// <summary>
		/// Both calls always return true and change nothing here, whereas Vuforia's own turn
		/// extended tracking on or off for the target.
		/// </summary>
		public bool StartExtendedTracking() => true;
		public bool StopExtendedTracking() => true;
	}

	internal class ImageTargetData : Target, ImageTarget
	{
		internal ImageTargetData(DataSet dataSet, string name, Vector3 min, Vector3 max) : base(dataSet, name, min, max) { }
	}

	// Parts: each side's centre and turn in the target's space (its face along the turned +y) and its width and height.
	internal class MultiTargetData : Target, MultiTarget
	{
		internal readonly Dictionary<string, (Vector3 centre, Quaternion turn, Vector2 size)> parts = new Dictionary<string, (Vector3, Quaternion, Vector2)>();
		internal MultiTargetData(DataSet dataSet, string name, Vector3 min, Vector3 max) : base(dataSet, name, min, max) { }
	}

	public class DataSet
	{
		internal readonly List<Target> targets = new List<Target>();
		internal bool active;

		static string FullPath(string path, VuforiaUnity.StorageType storage) =>
			storage == VuforiaUnity.StorageType.STORAGE_ABSOLUTE ? path : Path.Combine(Application.persistentDataPath, path);

		// A data set is its XML file and the .dat file beside it.
		public static bool Exists(string path, VuforiaUnity.StorageType storageType)
		{
			string xml = FullPath(path, storageType);
			return File.Exists(xml) && File.Exists(Path.ChangeExtension(xml, ".dat"));
		}

		// Reads <QCARConfig><Tracking>: each ImageTarget (name, size "w h") not used as a part, and each MultiTarget, whose
		// extent is that of its Parts (ImageTargets placed by translation "x y z" and rotation "AD: x y z degrees").
		public bool Load(string path, VuforiaUnity.StorageType storageType)
		{
			// Only the XML is parsed; the .dat file must exist but is never read, whereas
			// Vuforia's loader takes the targets' image data from it.
			if (targets.Count > 0 || !Exists(path, storageType))
				return false;
			try
			{
				XElement tracking = XDocument.Load(FullPath(path, storageType)).Root;
				tracking = tracking.Name == "QCARConfig" ? tracking.Element("Tracking") : null;
				if (tracking == null)
					return false;
				var sizes = tracking.Elements("ImageTarget").ToDictionary(e => (string)e.Attribute("name"), e => Numbers((string)e.Attribute("size")));
				var parts = new HashSet<string>(tracking.Elements("MultiTarget").SelectMany(m => m.Elements("Part")).Select(p => (string)p.Attribute("name")));
				foreach (var pair in sizes.Where(s => !parts.Contains(s.Key)))
				{
					Vector3 half = new Vector3(pair.Value[0], 0, pair.Value[1]) * 0.5f;
					targets.Add(new ImageTargetData(this, pair.Key, -half, half));
				}
				foreach (XElement multi in tracking.Elements("MultiTarget"))
				{
					var corners = new List<Vector3>();
					var placed = new Dictionary<string, (Vector3, Quaternion, Vector2)>();
					foreach (XElement part in multi.Elements("Part"))
					{
						if (!sizes.TryGetValue((string)part.Attribute("name"), out float[] size))
							continue;
						float[] t = Numbers((string)part.Attribute("translation") ?? "0 0 0");
						float[] r = Numbers(((string)part.Attribute("rotation") ?? "AD: 1 0 0 0").Replace("AD:", ""));
						// Vuforia's axes are right-handed with z out of the target; Unity's target space swaps y and z.
						Quaternion q = Quaternion.AngleAxis(-r[3], new Vector3(r[0], r[2], r[1]));
						placed[(string)part.Attribute("name")] = (new Vector3(t[0], t[2], t[1]), q, new Vector2(size[0], size[1]));
						foreach (float sx in new[] { -0.5f, 0.5f })
							foreach (float sz in new[] { -0.5f, 0.5f })
								corners.Add(q * new Vector3(sx * size[0], 0, sz * size[1]) + new Vector3(t[0], t[2], t[1]));
					}
					Vector3 min = corners.Count > 0 ? corners.Aggregate(Vector3.Min) : Vector3.zero;
					Vector3 max = corners.Count > 0 ? corners.Aggregate(Vector3.Max) : Vector3.zero;
					var multiTarget = new MultiTargetData(this, (string)multi.Attribute("name"), min, max);
					foreach (var pair in placed)
						multiTarget.parts[pair.Key] = pair.Value;
					targets.Add(multiTarget);
				}
			}
			catch (Exception e) when (e is System.Xml.XmlException || e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
			{
				Debug.LogError("Vuforia: cannot read data set " + path + ": " + e.Message);
				targets.Clear();
				return false;
			}
			foreach (Target target in targets)
				TrackerManager.Instance.GetStateManager().CreateBehaviour(target);
			return true;
		}

		static float[] Numbers(string text) =>
			text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();

		public IEnumerable<Trackable> GetTrackables() => targets.ToArray();
		public bool Contains(Trackable trackable) => trackable is Target t && targets.Contains(t);
	}

	public abstract class Tracker
	{
		public bool IsActive { get; private set; }
		/// <summary>
		/// Start and Stop only flip IsActive, and Start always returns true; Vuforia's tracker
		/// really starts and stops tracking on the camera frames.
		/// </summary>
		public bool Start() { IsActive = true; return true; }
		public void Stop() { IsActive = false; }
	}

	public class ObjectTracker : Tracker
	{
		readonly List<DataSet> dataSets = new List<DataSet>();

		public DataSet CreateDataSet()
		{
			var dataSet = new DataSet();
			dataSets.Add(dataSet);
			return dataSet;
		}

		public bool ActivateDataSet(DataSet dataSet)
		{
			if (dataSet == null || !dataSets.Contains(dataSet) || dataSet.active)
				return false;
			dataSet.active = true;
			return true;
		}

		public bool DeactivateDataSet(DataSet dataSet)
		{
			if (dataSet == null || !dataSet.active)
				return false;
			dataSet.active = false;
			return true;
		}

		// An active data set cannot be destroyed; its behaviours go with it when asked.
		public bool DestroyDataSet(DataSet dataSet, bool destroyTrackables)
		{
			if (dataSet == null || dataSet.active || !dataSets.Remove(dataSet))
				return false;
			if (destroyTrackables)
				foreach (Target target in dataSet.targets)
					TrackerManager.Instance.GetStateManager().DestroyTrackableBehavioursForTrackable(target, true);
			return true;
		}

		public IEnumerable<DataSet> GetActiveDataSets() => dataSets.Where(d => d.active).ToArray();
	}

	public class StateManager
	{
		readonly List<TrackableBehaviour> behaviours = new List<TrackableBehaviour>();

		public IEnumerable<TrackableBehaviour> GetTrackableBehaviours()
		{
			behaviours.RemoveAll(b => b == null);
			return behaviours.ToArray();
		}

		public void DestroyTrackableBehavioursForTrackable(Trackable trackable, bool destroyGameObject)
		{
			foreach (TrackableBehaviour tb in GetTrackableBehaviours().Where(b => b.target == trackable))
			{
				behaviours.Remove(tb);
				UnityEngine.Object.Destroy(destroyGameObject ? (UnityEngine.Object)tb.gameObject : tb);
			}
		}

		// A new GameObject named after the target, carrying the app's concrete image or multi target behaviour.
		internal void CreateBehaviour(Target target)
		{
			Type type = Concrete(target is ImageTarget ? typeof(ImageTargetAbstractBehaviour) : typeof(MultiTargetAbstractBehaviour));
			var tb = (TrackableBehaviour)new GameObject(target.Name).AddComponent(type);
			tb.target = target;
			behaviours.Add(tb);
		}

		static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type>();
		static Type Concrete(Type abstractType)
		{
			if (!concrete.TryGetValue(abstractType, out Type type))
			{
				type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types).FirstOrDefault(t => !t.IsAbstract && abstractType.IsAssignableFrom(t));
				concrete[abstractType] = type ?? throw new InvalidOperationException("No concrete subclass of " + abstractType.Name);
			}
			return type;
		}

		static IEnumerable<Type> Types(System.Reflection.Assembly assembly)
		{
			try { return assembly.GetTypes(); }
			catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
		}
	}

	public class TrackerManager
	{
		public static TrackerManager Instance { get; internal set; } = new TrackerManager();
		internal ObjectTracker objectTracker;
		readonly StateManager stateManager = new StateManager();

		public T GetTracker<T>() where T : Tracker => objectTracker as T;

		public bool DeinitTracker<T>() where T : Tracker
		{
			if (!(objectTracker is T))
				return false;
			objectTracker = null;
			return true;
		}

		public StateManager GetStateManager() => stateManager;
	}
}
