namespace PClient
{
	/// <summary>
	/// How a user operation ended; None when a query found nothing.
	/// </summary>
	public enum TaskResult
	{
		None,
		IsSucceed,
		IsFaulted,
		IsCanceled
	}
}
