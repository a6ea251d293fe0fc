/*
 * Represents a successful HTTP 200 response with an empty body and no enumerable headers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Azure;
using Azure.Core;

namespace Fenleno.DocumentAi.Azure.Mock
{
	public class MockResponse : Response
	{
		public override int Status => (int)HttpStatusCode.OK;
		public override string ReasonPhrase => HttpStatusCode.OK.ToString();
		/// <summary>
		/// The setter discards assignments, so the stream is always Stream.Null.
		/// </summary>
		public override Stream ContentStream { get => Stream.Null; set { } }
		public override string ClientRequestId { get => string.Empty; set { } }
		public override void Dispose()
		{
		}

		/// <summary>
		/// Every header name is reported as present with an empty value, while EnumerateHeaders
		/// yields nothing.
		/// </summary>
		protected override bool TryGetHeader(string name, out string value)
		{
			value = string.Empty;
			return true;
		}

		protected override bool TryGetHeaderValues(string name, out IEnumerable<string> values)
		{
			values = Array.Empty<string>();
			return true;
		}

		protected override bool ContainsHeader(string name)
		{
			return true;
		}

		protected override IEnumerable<HttpHeader> EnumerateHeaders()
		{
			return Array.Empty<HttpHeader>();
		}

		public override bool IsError => false;

		public override string ToString()
		{
			return "MockResponse";
		}
	}
}
