/*
 * A one-method callback contract: implementers receive a single boolean availability flag for each
 * reported change.
 */
namespace GaldaLin.TouchApp.Viewer.Android
{
	public interface IConnectivityListener
	{
		void ConnectivityChanged(bool isAvailable);
	}
}
