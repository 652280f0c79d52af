/*
 * An IAppControls whose SetVisible only logs an error and changes nothing.
 */
using UnityEngine;

namespace CoreNonVr.AppControls
{
	public class MockAppControls : IAppControls
	{
		public void SetVisible(bool visible)
		{
			Debug.LogError("Not implemented MockAppControls.SetVisible");
		}
	}
}
