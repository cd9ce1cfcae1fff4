/*
 * Shows or hides this object's UILabel by enabling or disabling it.
 */
using UnityEngine;

public class DevelopmentServerLabel : MonoBehaviour 
{
  public void Show()
  {
    GetComponent<UILabel>().enabled = true;
  }

  public void Hide()
  {
    GetComponent<UILabel>().enabled = false;
  }
}
