/*
 * Calls two library entry points directly: the product listings must name exactly these two
 * products in this order, and a sender made from an envelope must expose that same instance as
 * OutgoingEnvelope.
 */
using System.Linq;

using BradeRix.Messaging;
using FenroTix;
using Xunit;

namespace SolneLioDesktopSharing.Tests
{
	public class LibraryCallTests
	{
		[Fact]
		public void TheProductListingsNameBothProducts()
		{
			Assert.Equal(new[] { "SolneLio Desktop Sharing", "ZZ Fare" }, ProductListings.GetProductListings().Select(listing => listing.Name));
		}

		[Fact]
		public void AMessageSenderKeepsTheEnvelopeItWasMadeFor()
		{
			MessageEnvelope envelope = new MessageEnvelope();

			Assert.Same(envelope, new MessageClientProcessor().CreateMessageSender(envelope).OutgoingEnvelope);
		}
	}
}
