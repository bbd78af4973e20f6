namespace Ixnovik.Core.DataModel
{
	/// <summary>
	/// Contains all possible statuses relevant to Ixnovik's invite system.
	/// </summary>
	public static class OpportunityInviteStatus
	{
		/// <summary>
		/// An open, opportunity active invite.
		/// </summary>
		public static readonly string OPEN = "O";                

		/// <summary>
		/// An accepted opportunity, user can work on it
		/// </summary>
		public static readonly string ACCEPTED = "A";

		/// <summary>
		/// Invite has been denied explicitly by the invitee
		/// </summary>
		public static readonly string DENIED = "D";
                
		/// <summary>
		/// Closed opportunity, and therefore, invite.
		/// </summary>
		public static readonly string REVOKED = "R";
	}
}
