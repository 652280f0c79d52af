using System.Collections.Generic;
using CrazyMinnow.SALSA;
using UnityEngine;

namespace Core.Abcde.Patient
{
    /// <summary>
    /// Prepares a loaded patient model for the ABCDE scenario: animator, child lookup, eyes, lip
    /// sync, voice source, clothes and the starting pose. The PatientController added here listens
    /// to the patient signals from its Awake.
    /// </summary>
    public static class PatientInitializer
    {
        private static readonly string[] ClothesNames = { "Top", "Bottom", "Shoes" };

        public static PatientController Do(GameObject model, RuntimeAnimatorController animatorController, bool undressed, string defaultPose)
        {
            // Meshes keep updating their bounds so the patient never vanishes at screen edges.
            foreach (var skinnedMeshRenderer in model.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                skinnedMeshRenderer.updateWhenOffscreen = true;
            }

            var animator = model.GetComponentInChildren<Animator>();
            if (animator == null) animator = model.AddComponent<Animator>();
            animator.applyRootMotion = true;
            animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
            animator.runtimeAnimatorController = animatorController;

            var controller = model.GetComponent<PatientController>();
            if (controller == null) controller = model.AddComponent<PatientController>();
            controller.animator = animator;

            // Children are looked up by name (jaw, eyes, equipment); on a duplicate name the first
            // one found is kept.
            controller.AllChildren = new Dictionary<string, Transform>();
            foreach (var child in model.GetComponentsInChildren<Transform>(true))
            {
                if (!controller.AllChildren.TryAdd(child.name, child))
                {
                    Debug.LogWarning($"[{nameof(PatientInitializer)}] Duplicate child name: {child.name}");
                }
            }

            controller.eyes = model.GetComponentInChildren<Eyes>();
            if (controller.eyes == null) controller.eyes = model.AddComponent<Eyes>();
            controller.salsa = model.GetComponentInChildren<Salsa>();
            if (controller.salsa == null) controller.salsa = model.AddComponent<Salsa>();
            controller.audioSource = model.GetComponentInChildren<AudioSource>();
            if (controller.audioSource == null) controller.audioSource = model.AddComponent<AudioSource>();

            // A neutral gaze target ahead of the chest (or of the model when the rig has no chest bone).
            var chest = animator.GetBoneTransform(HumanBodyBones.Chest);
            var frontLookAim = new GameObject("FrontLookAim").transform;
            frontLookAim.SetParent(chest != null ? chest : model.transform, false);
            frontLookAim.localPosition = new Vector3(0f, 0.5f, 1f);
            controller.frontLookAim = frontLookAim;

            foreach (var clothesName in ClothesNames)
            {
                controller.ToggleChild(clothesName, !undressed);
            }

            controller.eyes.useAffinity = true;
            controller.eyes.lookTarget = null;
            controller.eyes.headRandom = true;

            controller.SetDefaultPose(defaultPose);
            animator.Play(defaultPose);

            return controller;
        }
    }
}
