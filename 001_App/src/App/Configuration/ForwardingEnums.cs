namespace App.Configuration
{
	/// <summary>
	/// How a proxy location picks its upstream (LocationRule.Policy).
	/// </summary>
	public enum UpstreamPolicy
	{
		/// <summary>No policy option: by the value of the request field named in LocationRule.Label when one is set, else any upstream.</summary>
		ByRequestField = 0,
		/// <summary>Any upstream.</summary>
		Any,
		/// <summary>By the client's address.</summary>
		ByClientAddress
	}

	/// <summary>
	/// FastCGI 1.0 record types.
	/// </summary>
	public enum RecordType : byte
	{
		BeginRequest = 1,
		AbortRequest = 2,
		EndRequest = 3,
		Params = 4,
		Stdin = 5,
		Stdout = 6,
		Stderr = 7
	}

	/// <summary>
	/// FastCGI 1.0 protocolStatus of an end-request record.
	/// </summary>
	public enum ErrorCode : byte
	{
		RequestComplete = 0,
		CantMultiplexConnection = 1,
		Overloaded = 2,
		UnknownRole = 3
	}

	/// <summary>
	/// FastCGI 1.0 flags of a begin-request record.
	/// </summary>
	public enum RequestFlags : byte
	{
		None = 0,
		KeepConnection = 1
	}

	/// <summary>
	/// Outcome of writing a FastCGI response body to the client.
	/// </summary>
	public enum WriteResult
	{
		Failed = 0,
		Completed,
		Pending,
		Aborted
	}
}
