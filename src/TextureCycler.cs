using UnityEngine;

/// <summary>
/// Cycles through an array of textures on a target material
/// </summary>
public class TextureCycler : MonoBehaviour
{
  public float interval = 5;
  public Texture2D[] textures;
  public Material targetMaterial;
  private float timeSinceChange;
  private int current;



  void Start()
  {

  }

  void Update()
  {
    timeSinceChange += Time.deltaTime;
    // The hard-coded 10 seconds is what sets the switch time; interval is not read. An empty
    // textures array throws here.
    if (timeSinceChange > 10)
    {
      current = (current + 1) % textures.Length;
      targetMaterial.mainTexture = textures[current];
      timeSinceChange = 0;
    }
  }
}
