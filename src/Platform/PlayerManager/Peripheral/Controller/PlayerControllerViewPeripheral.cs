/*
 * Holds the scene references of the first-person rig and swaps the hand mesh's materials between a
 * cached default set and two glove materials. Awake shows the canvas and caches the renderer's
 * materials, so SetupDefaultMaterials can restore them later.
 */
using System.Collections.Generic;
using CoreNonVr.PlayerManager;
using UnityEngine;

namespace Platform.PlayerManager.Peripheral.Controller
{
    public class PlayerControllerViewPeripheral : MonoBehaviour
    {
        public GameObject canvas;
        public Transform player;
        public Camera cam;
        public Transform lookTarget;
        public FirstPersonController firstPersonController;
        public GameObject[] reticules;
        [SerializeField] private Animator animator;
        [SerializeField] private List<Material> glovesMaterials;
        [SerializeField] private SkinnedMeshRenderer skinnedMeshRenderer;
        private Material[] _defaultMaterials;

        private void Awake()
        {
            SetActivePanel(true);
            if (skinnedMeshRenderer != null) _defaultMaterials = skinnedMeshRenderer.materials;
        }

        public Animator GetPlayerAnimator() => animator;

        public void ChangeGlovesMaterials()
        {
            // glovesMaterials needs at least two entries. Only the first two are used, and this
            // new array replaces every material on the renderer.
            var materials = new Material[] {glovesMaterials[0], glovesMaterials[1]};
            if (skinnedMeshRenderer != null) skinnedMeshRenderer.materials = materials;
        }

        public void SetupDefaultMaterials()
        {
            if (skinnedMeshRenderer != null) skinnedMeshRenderer.materials = _defaultMaterials;
        }

        public void SetActivePanel(bool val) => canvas.SetActive(val);
    }
}
