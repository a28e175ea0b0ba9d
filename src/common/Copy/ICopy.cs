/*
 * Implementations return a copy of themselves, typed only as ICopy.
 */
namespace Copy
{
	public interface ICopy
	{
		ICopy getCopy();
	}
}
