/*
 * Holds the scene references for the orbit player and creates its camera controller. Init adds
 * OrbitCameraTouch or OrbitCameraMouse to the camera object, according to touchInput, and hands it
 * the camera target. Init also saves the renderer's materials so that a gloves swap can be undone
 * later.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CoreNonVr.PlayerManager.PlayerControllerOrbit
{
    public class PlayerControllerViewOrbit : MonoBehaviour
    {
        public Camera cam;

        [HideInInspector] 
        public OrbitCamera orbitCamera;

        public Transform lookTarget;

        [SerializeField] 
        private Animator animator;

        [SerializeField] 
        private List<Material> glovesMaterials;

        [SerializeField] 
        private SkinnedMeshRenderer skinnedMeshRenderer;

        [SerializeField] 
        private Transform cameraTarget;

        [SerializeField]
        private bool touchInput;

        private Material[] _defaultMaterials;

        public void Init()
        {
            if (touchInput)
            {
                // Each Init call adds a further component to the camera object.
                orbitCamera = cam.gameObject.AddComponent<OrbitCameraTouch>();
            }
            else
            {
                orbitCamera = cam.gameObject.AddComponent<OrbitCameraMouse>();
            }

            orbitCamera.cameraTarget = cameraTarget;
            
            if (skinnedMeshRenderer != null)
            {
                // Reading materials gives this renderer its own instances, which
                // SetupDefaultMaterials later puts back.
                _defaultMaterials = skinnedMeshRenderer.materials;
            }
        }

        public Animator GetPlayerAnimator()
        {
            return animator;
        }

        public void ChangeGlovesMaterials()
        {
            // The list replaces the whole material array, so its order and count decide what each
            // material slot gets.
            skinnedMeshRenderer.materials = glovesMaterials.ToArray();
        }

        public void SetupDefaultMaterials()
        {
            if (skinnedMeshRenderer != null)
            {
                skinnedMeshRenderer.materials = _defaultMaterials;
            }
        }
    }
}
