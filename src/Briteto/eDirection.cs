/*
 * Four directions and a None value.
 */
namespace Briteto
{
	public enum eDirection
	{
		None,
		Up,
		Down,
		Left,
		Right,
	}
}
