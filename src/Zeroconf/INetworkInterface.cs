/*
 * Internal network contract with two asynchronous, cancellable operations: send request bytes
 * within a scan time, with retries and delays, reporting each response, or listen for
 * announcements along with adapter information.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zeroconf
{
    internal interface INetworkInterface
    {
        Task NetworkRequestAsync(
            byte[] requestBytes,
            TimeSpan scanTime,
            int retries,
            int retryDelayMilliseconds,
            Action<string, byte[]> onResponse,
            CancellationToken cancellationToken);

        Task ListenForAnnouncementsAsync(Action<AdapterInformation, string, byte[]> callback, CancellationToken cancellationToken);
    }
}
