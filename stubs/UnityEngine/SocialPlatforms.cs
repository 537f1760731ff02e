// A plain stand-in for Unity's engine: the UnityEngine.SocialPlatforms namespace, which sceneLoader.cs
// imports but uses nothing from; a namespace needs one type to exist.
namespace UnityEngine.SocialPlatforms
{
	internal static class SocialPlatformsNamespace { }
}
