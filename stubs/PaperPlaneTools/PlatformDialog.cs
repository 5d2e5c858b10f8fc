// Stand-in for the native platform dialog (a device dialog no registry serves): holds the dialog shown and its button labels; no one answers it.
using System;

public static class PlatformDialog
{
	public enum Type
	{
		SubmitOnly,
		OKCancel,
		YesNo
	}

	public static string Title { get; private set; }

	public static string Message { get; private set; }

	public static bool IsShowing { get; private set; }

	public static string PositiveLabel { get; private set; }

	public static string NegativeLabel { get; private set; }

	public static void SetButtonLabel(string positive, string negative)
	{
		PositiveLabel = positive;
		NegativeLabel = negative;
	}

	public static void Show(string title, string message, Type buttonType, Action onPositive, Action onNegative)
	{
		Title = title;
		Message = message;
		IsShowing = true;
	}

	public static void Dismiss()
	{
		IsShowing = false;
	}
}
