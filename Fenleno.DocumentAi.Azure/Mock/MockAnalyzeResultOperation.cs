/*
 * Provides an Operation<AnalyzeResult> that is finished as soon as it is built. It reports
 * completion and a value at once, and every status or raw-response call returns a new MockResponse
 * with status 200 instead of polling.
 */
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.AI.DocumentIntelligence;

namespace Fenleno.DocumentAi.Azure.Mock
{
	public class MockAnalyzeResultOperation : Operation<AnalyzeResult>
	{
		public MockAnalyzeResultOperation(AnalyzeResult result)
		{
			Value = result;
		}

		/// <summary>
		/// Every instance reports this same fixed id.
		/// </summary>
		public override string Id => "mock-operation";
		public override bool HasCompleted => true;
		public override bool HasValue => true;

		public override AnalyzeResult Value { get; }

		public override Response GetRawResponse()
		{
			// Return a dummy success response
			return new MockResponse();
		}

		public override Response UpdateStatus(CancellationToken cancellationToken = default) => new MockResponse();

		public override ValueTask<Response> UpdateStatusAsync(CancellationToken cancellationToken = default) => new ValueTask<Response>(new MockResponse());
	}
}
