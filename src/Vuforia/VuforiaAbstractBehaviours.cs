/*
 * Declares concrete Vuforia behaviour classes, each an empty subclass of its abstract base, so
 * they can be attached as components.
 */
using System.Xml.Serialization;

namespace Vuforia
{
    public class BackgroundPlaneBehaviour : BackgroundPlaneAbstractBehaviour
    {
    }

    public class CloudRecoBehaviour : CloudRecoAbstractBehaviour
    {
    }

    public class CylinderTargetBehaviour : CylinderTargetAbstractBehaviour
    {
    }

    public class HideExcessAreaBehaviour : HideExcessAreaAbstractBehaviour
    {
    }

    public class ImageTargetBehaviour : ImageTargetAbstractBehaviour
    {
    }
}
