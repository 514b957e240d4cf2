/*
 * Pushes a new Guid suffix to peers asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace TELTATRA.Source.Opc.Runtime.Helpers
{
	public interface ISuffixManagerProxy
	{
		Task SetSuffixOnPeers(Guid newSuffix);
	}
}
