// Stand-in for Boomlagoon JSON (namespace Boomlagoon.JSON). web.cs imports the namespace but calls
// nothing in it; a namespace needs one type to exist in another assembly.
namespace Boomlagoon.JSON
{
	internal static class BoomlagoonNamespace { }
}
