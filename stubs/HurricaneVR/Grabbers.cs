// Stand-in for HurricaneVR's grabbers (HurricaneVR.Framework.Core.Grabbers): plain hand components the rig refers to.
using UnityEngine;

namespace HurricaneVR.Framework.Core.Grabbers
{
    public abstract class HVRGrabberBase : MonoBehaviour
    {
    }

    public class HVRHandGrabber : HVRGrabberBase
    {
    }
}
