/*
 * A Unity base component for world objects the player can interact with, generic over the view
 * type. Init stores the controller, takes the blink material from its view, shuffles the answer
 * actions into random order, adds a MeshCollider for each child renderer, runs PostInit and then
 * enters the initial state. Every frame, Update asks the current state for a successor and enters
 * it when one is returned. Update throws until Init has set a state. Layer changes choose an
 * opaque or transparent variant for each renderer, and OnDestroy resets the layers and removes the
 * added colliders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Core.OpenWorld
{
    public abstract class InteractableObject<T> : MonoBehaviour where T : OpenWorldView
    {
        protected List<Renderer> Renderers;

        protected OpenWorldController<T> Controller;

        private Material _blinkMaterial;

        private InteractableObjectState<T> _state;

        protected abstract InteractableObjectState<T> GetInitialState();
        // Any post actions after setting Controller and ButtonAction.
        protected abstract void PostInit();

        public abstract bool IsHovered();

        public abstract void ShowMultipleAnswers();

        /// <summary>
        /// Reads the first entry of the shuffled list, so with several actions it reflects
        /// whichever action landed first.
        /// </summary>
        public bool IsCorrect => ButtonActions[0].isCorrect;

        public bool IsSingleAnswer => ButtonActions.Count == 1;

        public List<OpenWorldScenarioButtonAction> ButtonActions;
        
        public void Init(IEnumerable<OpenWorldScenarioButtonAction> buttonActions, OpenWorldController<T> controller)
        {
            Debug.Log("[OpenWorld] [InteractableObject] Initialization...");
            
            try
            {
                Controller = controller;

                _blinkMaterial = Controller.view.blinkMaterial;

                System.Random rand = new System.Random();
                Debug.Log("[OpenWorld] [InteractableObject] Shuffle ButtonActions");
                // Each element gets a random sort key, which yields a random permutation; keys
                // 812, 37 and 501 would reorder three actions as second, third, first.
                ButtonActions = buttonActions.OrderBy(_ => rand.Next()).ToList();

                Debug.Log("[OpenWorld] [InteractableObject] Get renderers");

                Renderers = GetComponentsInChildren<Renderer>().ToList();

                // Bake renderers on object.
                
                Debug.Log("[OpenWorld] [InteractableObject] Bake renderers");

                foreach (var r in Renderers)
                {
                    var meshCollider = r.gameObject.AddComponent<MeshCollider>();
                    
                    // A skinned renderer's current pose is baked into a new Mesh, so its collider
                    // is a snapshot taken at Init and does not follow later animation.
                    if (r.gameObject.GetComponent<SkinnedMeshRenderer>() != null)
                    {
                        var skinnedRenderer = r.gameObject.GetComponent<SkinnedMeshRenderer>();
                        var mesh = new Mesh();
                        skinnedRenderer.BakeMesh(mesh, true);
                        meshCollider.sharedMesh = mesh;
                    }
                    else
                    {
                        meshCollider.sharedMesh = r.gameObject.GetComponent<MeshFilter>().sharedMesh;
                    }
                }

                Debug.Log("[OpenWorld] [InteractableObject] Initialize state");
                
                // Runs after Controller, ButtonActions and the colliders are set, and before the
                // initial state is created, so that state can rely on them.
                PostInit();

                _state = GetInitialState();
                _state.Enter();

                Debug.Log("[OpenWorld] [InteractableObject] Successful initialization.");
            }
            catch (Exception e)
            {
                Debug.LogError("[OpenWorld] [InteractableObject] Unexpected exception when initialize object...: " + e);
                // Wrapping keeps the original exception as the inner exception while the failure
                // still propagates to the caller.
                throw new Exception("[OpenWorld] [InteractableObject] Unexpected exception when initialize object...", e);
            }
        }

        private void Update()
        {
            if (_state == null)
            {
                Debug.LogError("[OpenWorld] [InteractableObject] Current _state is null and can't invoke Update for next state!");
                throw new Exception("[OpenWorld] [InteractableObject] Current _state is null and can't invoke Update for next state!");
            }

            // A null result keeps the current state; a non-null result replaces it, and its Enter
            // runs once in this same frame.
            var next = _state.Update();
            if (next == null) { return; }
            _state = next;
            _state.Enter();
        }

        public void SetColorAndAlpha(Color color, float alpha)
        {
            // Every object initialised with the same view holds this same material reference, so
            // the colour and alpha change for all of them.
            _blinkMaterial.SetColor(Shader.PropertyToID("_Highlight_Color"), color);
            _blinkMaterial.SetFloat(Shader.PropertyToID("_Alpha"), alpha);
        }

        public void SetLayer(IOLayer layer)
        {
            foreach (var r in Renderers)
            {
                // Materials without a RenderType tag fall back to "Opaque" and get the opaque
                // layer variant.
                r.gameObject.layer = GetOpaqueOrTransparentLayer(r.material.GetTag("RenderType", false, "Opaque") == "Opaque", layer);
            }
        }

        private int GetOpaqueOrTransparentLayer(bool opaque, IOLayer layer)
        {
            switch(layer)
            {
                case IOLayer.Default:
                    // Default ignores opacity and uses a single layer.
                    return LayerMask.NameToLayer("Default");
                case IOLayer.Blink:
                    return opaque ? LayerMask.NameToLayer("BlinkOpaque") : LayerMask.NameToLayer("BlinkTransparent");
                case IOLayer.Highlight:
                    return opaque ? LayerMask.NameToLayer("HighlightOpaque") : LayerMask.NameToLayer("HighlightTransparent");
                case IOLayer.Outline:
                    return opaque ? LayerMask.NameToLayer("OutlineOpaque") : LayerMask.NameToLayer("OutlineTransparent");
                default:
                    throw new ArgumentOutOfRangeException(nameof(layer), layer, null);
            }
        }

        private void OnDestroy()
        {
            // Returns the renderers to the default layer so they leave blink, highlight or outline
            // rendering.
            SetLayer(IOLayer.Default);
            Destroy(gameObject.GetComponent<Rigidbody>());
            foreach (var r in Renderers)
            {
                // Removes the colliders that Init added to each renderer.
                Destroy(r.gameObject.GetComponent<MeshCollider>());
            }
        }

        public void DoSingleAction()
        {
            // Performs the first shuffled action, passing null as the second argument.
            Controller.DoButtonAction(ButtonActions[0], null);
        }
    }
}
