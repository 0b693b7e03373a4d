/*
 * Keep-alive request, sent as a single space with no requestId or pending tracking.
 */
namespace BeldeTec.Core
{
	public class NordevexPingRequest : BeldeTecRequest
	{
		public NordevexPingRequest() : base(" ")
		{
			// Empty
		}
	}
}
