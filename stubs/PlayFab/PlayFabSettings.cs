// Stand-in for the backend client library's settings and error types (not the real ones).
namespace PlayFab
{
	public static class PlayFabSettings
	{
		public static string TitleId;
	}

	public enum PlayFabErrorCode
	{
		Unknown,
		InvalidParams,
		InvalidTitleId,
		NotAuthenticated,
		ServiceUnavailable,
		AccountNotFound,
		AccountBanned,
		InvalidFacebookToken,
		LinkedAccountAlreadyClaimed,
		AccountAlreadyLinked,
		InvalidReceipt,
		ReceiptAlreadyUsed,
		ItemNotFound,
		WrongVirtualCurrency,
		WrongPrice,
		InsufficientFunds
	}

	public class PlayFabError
	{
		public PlayFabErrorCode Error;
		public string ErrorMessage;
		public object CustomData;
	}
}
