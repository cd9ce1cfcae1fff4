using UnityEngine;

/// <summary>
/// Orients a transform to use a specific transform for when the device is oriented in a vertical vs horizontal manner
/// </summary>
public class PageGravityOrienter : MonoBehaviour
{
  // The transform to orient
  public Transform OrientationTransform;

  // The transform to use when the device is vertically orientied (standing or upside down standing)
  public Vector3 VerticalOrientationPosition;
  public Vector3 VerticalOrientationRotation;

  // The transform to use when the device is horizontally orieinted (laying flat on ground or upside down flat on ground)
  public Vector3 HorizontalOrientationPosition;
  public Vector3 HorizontalOrientationRotation;

  public bool UpdateEachFrame = false;

  private Transform trackableTransform;
  private Vuforia.VuforiaBehaviour vuforiaBehaviour;

  void Start()
  {
    // With no gyroscope the transform is never oriented and keeps its authored pose.
    if (!SystemInfo.supportsGyroscope)
    {
      return;
    }
    Input.gyro.enabled = true;
    if (ColARManager.Instance != null)
    {
      vuforiaBehaviour = ColARManager.Instance.vuforiaBehaviour;
      if (ColARManager.Instance.ActivePage != null)
      {
        // The page transform is taken once here, so a page activated later is not seen even with
        // UpdateEachFrame.
        trackableTransform = ColARManager.Instance.ActivePage.GetTrackableTransform();
      }
    }
    Orient();
  }

  void Update()
  {
    if (!SystemInfo.supportsGyroscope)
    {
      return;
    }
    if(UpdateEachFrame)
    {
      Orient();
    }
  }

  private void Orient()
  {
    // Orient does nothing until both the tracker and a page transform have been found.
    if (vuforiaBehaviour != null && trackableTransform != null)
    {
      Quaternion orientation;
      CalculateMarkerOrientation.MarkerOrientation mo = CalculateMarkerOrientation.CalculateOrientation(vuforiaBehaviour.transform, trackableTransform, out orientation);
      // Flat orientations use the horizontal pose. Every standing orientation, and any unexpected
      // value, uses the vertical pose.
      switch (mo)
      {
        case CalculateMarkerOrientation.MarkerOrientation.OnGround:
        case CalculateMarkerOrientation.MarkerOrientation.OnGroundUpsideDown:
          OrientationTransform.localPosition = HorizontalOrientationPosition;
          OrientationTransform.localRotation = Quaternion.Euler(HorizontalOrientationRotation);
          break;
        default:
        case CalculateMarkerOrientation.MarkerOrientation.StandingLeftSide:
        case CalculateMarkerOrientation.MarkerOrientation.StandingRightSide:
        case CalculateMarkerOrientation.MarkerOrientation.StandingUp:
        case CalculateMarkerOrientation.MarkerOrientation.StandingUpsideDown:
          OrientationTransform.localPosition = VerticalOrientationPosition;
          OrientationTransform.localRotation = Quaternion.Euler(VerticalOrientationRotation);
          break;
      }

    }
  }
}
