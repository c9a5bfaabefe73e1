/*
 * An immutable pair of a current count and a total.
 */
namespace GaldaLin.TouchApp.Viewer
{
	public class ProgressStatus
	{
		public ProgressStatus (int current, int total)
		{
			Current = current;
			Total = total;
		}

		public int Current { get; }

		public int Total { get; }
	}
}
