/*
 * Collects the horizontal and vertical layout groups under this object and lets callers switch all
 * of them on or off at once. Awake creates the two empty lists, and each OnEnable calls Init,
 * which searches the hierarchy only for a list that is still empty. A group added to the hierarchy
 * after a list has been filled is therefore never picked up.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LayoutSectionController : MonoBehaviour
{

	#region Member Variables

	private List<HorizontalLayoutGroup> _horizontalLayoutGroups;
	private List<VerticalLayoutGroup> _verticalLayoutGroups;

	#endregion

	#region MonoBehaviour Functions

	private void Awake ()
	{
		_horizontalLayoutGroups = new List<HorizontalLayoutGroup>();
		_verticalLayoutGroups = new List<VerticalLayoutGroup>();
	}

	private void OnEnable()
	{
		Init();
	}

	#endregion

	#region Public Functions

	public void ToggleLayoutGroups(bool enabled )
	{
		for( int i =0; i < _horizontalLayoutGroups.Count; ++i )
		{
			_horizontalLayoutGroups[ i ].enabled = enabled;
		}

		for( int i = 0; i < _verticalLayoutGroups.Count; ++i )
		{
			_verticalLayoutGroups[ i ].enabled = enabled;
		}
	}

	#endregion

	#region Internal Functions

	private void Init()
	{
		// Searching only when the list is empty stops repeated enable cycles from appending the
		// same groups again. A hierarchy with no groups of a kind is searched again on the next
		// enable.
		if ( _verticalLayoutGroups.Count == 0 )
		{
			GetComponentsInChildren<VerticalLayoutGroup>( _verticalLayoutGroups );
		}

		if( _horizontalLayoutGroups != null && _horizontalLayoutGroups.Count == 0 )
		{
			GetComponentsInChildren<HorizontalLayoutGroup>( _horizontalLayoutGroups );
		}
	}

	#endregion

}
