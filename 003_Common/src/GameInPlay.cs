/*
 * A Game subtype that adds no members of its own.
 */
namespace Common
{
	public class GameInPlay : Game
	{
	}
}
