using UnityEngine;

public class ParticleSystemSorter : MonoBehaviour
{

  void Start()
  {
    // Puts the particles on the "foreground" sorting layer, just behind order 0 on that layer.
    GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = "foreground";
    GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingOrder = -1;
  }

  // Update is called once per frame
  void Update()
  {

  }
}
