
/*
 * Lets messages pass one way only; the argument is never read, so even null passes IsValid and
 * CanPublish.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
	public class ArbitraryMessageIntegrityCheck : ITypedIntegrityCheck<ArbitraryMessage>
	{
		public bool IsValid(ArbitraryMessage msg)
		{
			// Always valid and publishable, never received.
			return true;
		}

		public bool CanPublish (ArbitraryMessage msg)
		{
			return true;
		}

		public bool CanReceive (ArbitraryMessage msg)
		{
			// Every incoming message is rejected, whatever it holds.
			return false;
		}
	}
}
