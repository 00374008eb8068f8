/*
 * Wraps MulticastService for two uses. NetworkRequestAsync parses the given query bytes into a
 * Message, sends it repeatedly within a fixed scan window, and reports every answer as the
 * sender's address plus the raw message bytes. ListenForAnnouncementsAsync keeps a service running
 * until it is cancelled and passes on every answer together with an adapter description. Each call
 * starts and stops its own service, so answers arrive only while a call is running. Cancellation
 * ends both methods quietly instead of throwing to the caller.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Makaretu.Dns;

namespace Zeroconf
{
    /// <summary>
    /// Sends mDNS queries and receives answers and announcements on every network adapter,
    /// through the mDNS package's MulticastService (224.0.0.251 / ff02::fb, port 5353).
    /// </summary>
    internal class MulticastNetworkInterface : INetworkInterface
    {
        private static log4net.ILog logger = log4net.LogManager.GetLogger("Zeroconf");

        public async Task NetworkRequestAsync(byte[] requestBytes, TimeSpan scanTime, int retries, int retryDelayMilliseconds,
            Action<string, byte[]> onResponse, CancellationToken cancellationToken)
        {
            var query = new Message();
            query.Read(requestBytes, 0, requestBytes.Length);

            using (var mdns = new MulticastService())
            {
                mdns.AnswerReceived += (s, e) =>
                {
                    // An exception from the callback is logged here rather than thrown out of the
                    // service's event handler, so later answers are still delivered.
                    try
                    {
                        onResponse(e.RemoteEndPoint.Address.ToString(), e.Message.ToByteArray());
                    }
                    catch (Exception ex)
                    {
                        logger.Warn("mDNS answer not handled: " + ex.Message);
                    }
                };
                mdns.Start();
                try
                {
                    var end = DateTime.UtcNow + scanTime;
                    // retries counts extra sends. For example, retries 2 gives up to three sends,
                    // and a negative value gives one send. Cancellation stops any further sends.
                    for (int attempt = 0; attempt <= Math.Max(0, retries) && !cancellationToken.IsCancellationRequested; attempt++)
                    {
                        mdns.SendQuery(query);
                        var left = end - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero)
                            break;
                        // Waits for the retry delay or for the rest of the window, whichever is
                        // shorter. A delay of zero or less waits out the whole window after the
                        // first send. Example: scanTime 3 s, retries 2 and delay 1000 give sends
                        // at about 0, 1 and 2 s and a final wait up to 3 s.
                        await Task.Delay(TimeSpan.FromMilliseconds(Math.Min(left.TotalMilliseconds, retryDelayMilliseconds > 0 ? retryDelayMilliseconds : left.TotalMilliseconds)), cancellationToken).ConfigureAwait(false);
                    }
                    // Covers the case where the sends run out before the window ends, so answers
                    // are collected for the full scanTime.
                    var rest = end - DateTime.UtcNow;
                    if (rest > TimeSpan.Zero)
                        await Task.Delay(rest, cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }
                finally
                {
                    mdns.Stop();
                }
            }
        }

        public async Task ListenForAnnouncementsAsync(Action<AdapterInformation, string, byte[]> callback, CancellationToken cancellationToken)
        {
            using (var mdns = new MulticastService())
            {
                mdns.AnswerReceived += (s, e) =>
                {
                    var address = e.RemoteEndPoint.Address.ToString();
                    // Picks the first interface that has a unicast address of the same family as
                    // the sender (IPv4 or IPv6). When there is none, the adapter name is left
                    // empty.
                    var adapter = MulticastService.GetNetworkInterfaces()
                        .FirstOrDefault(n => n.GetIPProperties().UnicastAddresses.Any(a => a.Address.AddressFamily == e.RemoteEndPoint.AddressFamily));
                    callback(new AdapterInformation(address, adapter != null ? adapter.Name : string.Empty), address, e.Message.ToByteArray());
                };
                mdns.Start();
                try
                {
                    // Blocks until the token is cancelled. The resulting cancellation exception is
                    // caught below, so the task completes normally.
                    await Task.Delay(Timeout.Infinite, cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }
                finally
                {
                    // Stopping before disposal ends answer delivery before the method returns.
                    mdns.Stop();
                }
            }
        }
    }
}
