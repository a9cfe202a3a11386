using Microsoft.Extensions.Hosting;

namespace EvvoLor.Helpers.Timers
{
    /// <summary>
    /// The daily timer that retries scheduled CEFT transfers.
    /// </summary>
    public interface ICEFTFundTransferTimer : IHostedService, IDisposable
    {
    }
}
