// Stand-in for the native platform dialog (a device dialog no registry serves): holds the dialog shown and its button labels; no one answers it.
using System;

public static class PlatformDialog
{
	public enum Type
	{
		OKCancel
	}

	private static string _title;
	private static string _message;
	private static bool _isShowing;
	private static string _positiveLabel;
	private static string _negativeLabel;

	public static void SetButtonLabel(string positive, string negative)
	{
		_positiveLabel = positive;
		_negativeLabel = negative;
	}

	public static void Show(string title, string message, Type buttonType, Action onPositive, Action onNegative)
	{
		_title = title;
		_message = message;
		_isShowing = true;
	}

	public static void Dismiss()
	{
		_isShowing = false;
	}
}
