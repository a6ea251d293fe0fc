/*
 * Enforces a timeout on each outgoing HTTP request as a message handler in the HttpClient
 * pipeline. The limit comes from a TimeSpan stored under the "RequestTimeout" request property, or
 * else from DefaultTimeout. SendAsync gets a linked cancellation source that fires after that
 * limit. If the send is canceled and the caller did not ask for it, the cancellation is reported
 * as a TimeoutException.
 */
using System;
using System.Resources;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration
{
    public class TimeoutHandler : DelegatingHandler
    {
        /// <summary>
        /// Gets or sets the default timeout to be used if no timeout is set on the request.
        /// </summary>
        /// <remarks>
        /// Default is set to 100 seconds.
        /// </remarks>
        public TimeSpan DefaultTimeout { get; set; } = TimeSpan.FromSeconds(100);

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The linked source is disposed once the send finishes, which stops its timer; a null
            // source is allowed here when no timer is needed.
            using (CancellationTokenSource cts = GetCancellationTokenSource(request, cancellationToken))
            {
                try
                {
                    return cts != null
                        ? await base.SendAsync(request, cts.Token)
                        : await base.SendAsync(request, cancellationToken);
                }
                catch (OperationCanceledException ex)
                {
                    // If the caller's own token was canceled, the OperationCanceledException
                    // propagates unchanged; only other cancellations, such as the timer firing,
                    // become a TimeoutException.
                    cancellationToken.ThrowIfCancellationRequested();

                    throw new TimeoutException(
						$"The request was canceled due to the configured HttpClient.Timeout of {DefaultTimeout} seconds elapsing.  Please consider checking the network connection and proxy settings.",
						ex);
                }
            }
        }

        private CancellationTokenSource GetCancellationTokenSource(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            TimeSpan? timeout = GetTimeout(request);
            // A per-request value wins over the default: a RequestTimeout of 5 seconds means
            // cancellation after 5 seconds, not 100.
            TimeSpan effectiveTimeout = timeout ?? DefaultTimeout;

            // An infinite timeout gets no timer, so SendAsync passes the caller's token straight
            // through.
            if (effectiveTimeout == Timeout.InfiniteTimeSpan)
            {
                return null;
            }

            // Linking keeps caller cancellation working while CancelAfter adds the timeout.
            CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.CancelAfter(effectiveTimeout);
            return cts;
        }

        private static TimeSpan? GetTimeout(HttpRequestMessage request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            object timeoutObj = null;
            // A missing property or a value that is not a TimeSpan yields null, which falls back
            // to DefaultTimeout.
            if (request.Properties != null
                && request.Properties.TryGetValue("RequestTimeout", out timeoutObj)
                && timeoutObj is TimeSpan timeout)
            {
                return timeout;
            }

            return null;
        }
    }
}
