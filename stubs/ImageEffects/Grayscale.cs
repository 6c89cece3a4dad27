// Stand-in for Unity Standard Assets' Grayscale image effect: a camera Behaviour that renders nothing.
namespace UnityStandardAssets.ImageEffects
{
	public class ImageEffectBase : UnityEngine.MonoBehaviour { }

	public class Grayscale : ImageEffectBase { }
}
