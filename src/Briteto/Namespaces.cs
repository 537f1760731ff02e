// Briteto.Story and Briteto.UI are imported by some scripts and hold nothing they use.
namespace Briteto.Story
{
}

namespace Briteto.UI
{
}
