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
    // The interval field sets the switch time. An empty
    // textures array throws here.
    if (timeSinceChange > interval)
    {
      current = (current + 1) % textures.Length;
      targetMaterial.mainTexture = textures[current];
      timeSinceChange = 0;
    }
  }
}
