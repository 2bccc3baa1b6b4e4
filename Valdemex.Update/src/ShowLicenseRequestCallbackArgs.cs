namespace Valdemex.Update
{
	/// <summary>
	/// Called when the license need to be shown
	/// </summary>
	public class ShowLicenseRequestCallbackArgs : System.EventArgs
	{
		#region Instances

		/// <summary>
		/// Eula
		/// </summary>
		public Valdemex.Grog.Update.Eula Eula { get; private set; }

		/// <summary>
		/// Accepted
		/// </summary>
		public bool Accepted { get; set; }

		#endregion

		public ShowLicenseRequestCallbackArgs(Valdemex.Grog.Update.Eula eula) {
			this.Eula = eula;
			// Starts declined; a listener must set Accepted to true, and the raiser reads it after
			// the event returns.
			this.Accepted = false;
		}

	}
}
