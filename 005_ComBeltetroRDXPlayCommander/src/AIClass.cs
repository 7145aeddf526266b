/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace Com.Beltetro.RD.XPlayCommander
{
	public class AIClass
	{
		public AIClass()
		{
		}
	}
}
