/*
 * Turns this object every frame to face the main camera found at start; with no main camera it
 * stays still.
 */
using UnityEngine;

namespace Modules.Type3
{
	public class LookAtCamera : MonoBehaviour
	{

		private Transform _camera;
		
		private void Start()
		{
			if(Camera.main != null)
				_camera = Camera.main.transform;
		}

		private void Update()
		{
			if(_camera == null)
				return;
			
			transform.LookAt(_camera);
		}
	}	
}
