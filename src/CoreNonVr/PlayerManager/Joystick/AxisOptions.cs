/*
 * Chooses which axes a Joystick reports; the other reads zero.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace CoreNonVr.PlayerManager.Joystick
{
	public enum AxisOptions
	{
		Both,
		Horizontal,
		Vertical
	}
}
