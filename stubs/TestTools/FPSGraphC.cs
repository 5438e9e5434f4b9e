// Stand-in for the FPSGraph frame-counter overlay: a behaviour that draws nothing.
public class FPSGraphC : UnityEngine.MonoBehaviour
{
}
