/*
 * Estimates how a tracked marker sits relative to gravity by combining the device gyroscope
 * attitude with the marker or camera rotation, then choosing which of the marker's six axis
 * directions lies closest to world up. Both CalculateOrientation overloads share one path, and the
 * shorter one discards the combined rotation. FindMinimumDirection does the classification, with
 * OrientationDistance pairing each candidate with its angle.
 */
using UnityEngine;
using System.Collections.Generic;
using Vuforia;

public static class CalculateMarkerOrientation {
  public enum MarkerOrientation {
    OnGround,
    OnGroundUpsideDown,
    StandingUp,
    StandingUpsideDown,
    StandingLeftSide,
    StandingRightSide
  }

  public static MarkerOrientation CalculateOrientation(Transform Camera, Transform Marker) {
    Quaternion orientation;
    return CalculateOrientation(Camera, Marker, out orientation);
  }


  public static MarkerOrientation CalculateOrientation(Transform Camera, Transform Marker, out Quaternion orientation)  {
    orientation = Input.gyro.attitude;
    orientation = orientation * Quaternion.Euler(0, 0, 180);
    orientation = Quaternion.Euler(90f, 180f, 0f) * orientation;
    // Only the CAMERA and FIRST_TARGET world centre modes add a tracked rotation; any other mode
    // leaves the orientation as the gyro attitude alone.
    switch (VuforiaARController.Instance.WorldCenterModeSetting) {
      case VuforiaARController.WorldCenterMode.CAMERA:
        orientation = orientation * Marker.localRotation;
        break;
      case VuforiaARController.WorldCenterMode.FIRST_TARGET:
        orientation = orientation * Quaternion.Inverse(Camera.localRotation);
        break;
    }
    OrientationDistance min = FindMinimumDirection(orientation);
    return min.orientation;
  }

  struct OrientationDistance {
    public MarkerOrientation orientation;
    public float angle;
    public static OrientationDistance create(MarkerOrientation o, float a) {
      OrientationDistance r;
      r.angle = a;
      r.orientation = o;
      return r;
    }
  }

  /// <summary>
  /// Measures the angle from world up to each rotated axis and keeps the smallest; because the test
  /// is strict less-than, a tie goes to the earlier entry. Example: an identity rotation gives 0°
  /// for up and 90° for forward and right, so OnGround wins.
  /// </summary>
  private static OrientationDistance FindMinimumDirection(Quaternion orientation) {
    List<OrientationDistance> directions = new List<OrientationDistance>();
    directions.Add(OrientationDistance.create(MarkerOrientation.StandingUp, Vector3.Angle(Vector3.up, orientation * Vector3.forward)));
    directions.Add(OrientationDistance.create(MarkerOrientation.StandingUpsideDown, Vector3.Angle(Vector3.up, orientation*-Vector3.forward)));
    directions.Add(OrientationDistance.create(MarkerOrientation.OnGround, Vector3.Angle(Vector3.up, orientation * Vector3.up)));
    directions.Add(OrientationDistance.create(MarkerOrientation.OnGroundUpsideDown, Vector3.Angle(Vector3.up, orientation * -Vector3.up)));
    directions.Add(OrientationDistance.create(MarkerOrientation.StandingLeftSide, Vector3.Angle(Vector3.up, orientation * Vector3.right)));
    directions.Add(OrientationDistance.create(MarkerOrientation.StandingRightSide, Vector3.Angle(Vector3.up, orientation * -Vector3.right)));
    OrientationDistance min = directions[0];
    for (int i=1;i<directions.Count;i++) {
      if (directions[i].angle < min.angle) {
        min = directions[i];
      }
    }
    return min;
  }
}
