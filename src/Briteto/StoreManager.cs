using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// The app store's side of medallion purchases. Receipts of bought products wait here until
	/// the player's data has been saved on the server, then are cleared. There is no billing
	/// service: a purchase is never paid, so no receipt ever comes in.
	/// </summary>
	public class StoreManager : MonoBehaviour
	{
		public static StoreManager Instance { get; private set; }

		private void Awake()
		{
			Instance = this;
		}

		private void OnDestroy()
		{
			Instance = null;
		}

		/// <summary>
		/// The save that holds the purchases has reached the server: their receipts are done with.
		/// </summary>
		public void ClearTransactionData()
		{
			// No billing service: no receipt is ever held, so there is nothing to clear.
		}
	}
}
