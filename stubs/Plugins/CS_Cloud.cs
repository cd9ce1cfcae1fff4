// Stand-in for the Edelweiss cloud system's cloud: holds its tint.
using UnityEngine;

namespace Edelweiss.CloudSystem
{
	public class CS_Cloud : MonoBehaviour
	{
		public Color Tint { get; set; } = Color.white;
	}
}
