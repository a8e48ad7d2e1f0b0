using System;

/// <summary>
/// What the social platform's integration calls back.
/// </summary>
public static class IntegrationCallbacks
{
	public static Action OnProgressReady;

	public static Action<string> OnLoginFailed;

	public static Action<string> OnConnectionFailed;

	public static Action OnRubiesChanged;

	public static Action OnLoadFromBackup;

	public static Action OnFriendsReceived;

	public static Action OnPaymentSystemInit;

	public static Action ShowGiftsAndBonusesPopup;
}
