using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class extends the PressedButton object to give it a text field for button labels
/// </summary>
public class LabeledButton : PressedButton
{
	#region Member Variables
	/// <summary>
	/// Possible violation:  No access modifier.
	/// Explanation:  This variable needs to be made accessible to inheriting classes, but is bound to a prefab and should not be made public.
	/// </summary>
	[SerializeField]
	protected TextMeshProUGUI _text;
	#endregion

	/// <summary>
	/// Sets the button to be non-interactable with the disabled button state
	/// </summary>
	public void SetDisabledState()
	{
		// Only interactability changes here; the label text and visuals are left to the caller.
		interactable = false;
	}
}
