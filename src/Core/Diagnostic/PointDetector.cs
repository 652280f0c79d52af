/*
 * Attaches contact points to a character model's bones and then projects them onto the model's
 * body meshes. Init moves the model off to the side, plays the T-Pose state and waits briefly.
 * Each contact point is matched to a model bone through the avatar's humanoid mapping and is
 * parented while that bone copies the pose of the same-named bone on the adult or child reference
 * skeleton. It then builds temporary mesh colliders and calls RaycastOn for every point before
 * removing the colliders and returning the model to the origin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Diagnostic
{
    public class PointDetector : MonoBehaviour
    {
        [SerializeField] private Transform refSkeleton;

        [SerializeField] private Transform childSkeleton;

        public async UniTask Init(GameObject model, bool isAdult, int pointsOffset, IList<ContactPoint> contactPoints,
            CancellationToken token)
        {
            if (model == null)
            {
                return;
            }

            model.transform.position = new Vector3(0, 50, 0);
            var animator = model.GetComponentInChildren<Animator>();

            if (!animator || !animator.avatar)
            {
                return;
            }

            animator.Play("T-Pose", 0);

            // The pause gives the animator time to apply the T-pose before bone transforms are
            // read; cancelling the token ends Init here.
            await UniTask.Delay(TimeSpan.FromSeconds(0.3), false, PlayerLoopTiming.Update, token);

            var avatar = animator.avatar;
            // ToDictionary throws if two transforms share a name, so bone names must be unique
            // within the model and within each skeleton.
            var modelTransforms = model.GetComponentsInChildren<Transform>().ToDictionary(x => x.name);
            var skeletonTransforms = (isAdult ? refSkeleton : childSkeleton).GetComponentsInChildren<Transform>()
                .ToDictionary(x => x.name);
            foreach (var point in contactPoints)
            {
                // HumanBone is a struct, so when no mapping matches, FirstOrDefault yields a
                // default value whose boneName is null.
                var link = avatar.humanDescription.human.FirstOrDefault(x => x.humanName == point.humanBone);
                if (link.boneName == null)
                {
                    continue;
                }

                modelTransforms.TryGetValue(link.boneName, out var modelTransform);
                if (modelTransform == null)
                {
                    continue;
                }

                skeletonTransforms.TryGetValue(point.bone, out var childTransform);
                if (childTransform == null)
                {
                    continue;
                }

                // The bone takes the reference bone's pose just for the SetParent call, and its
                // own pose is put back afterwards.
                var modelPos = modelTransform.position;
                var modelRot = modelTransform.rotation;

                modelTransform.SetPositionAndRotation(childTransform.position, childTransform.rotation);

                point.SetParent(modelTransform);

                modelTransform.SetPositionAndRotation(modelPos, modelRot);
            }

            var bodies = model.GetComponentsInChildren<SkinnedMeshRenderer>();
            var colliders = new List<MeshCollider>();
            foreach (var toBake in bodies)
            {
                var name = toBake.gameObject.name;
                if (name == "Top" || name == "Bottom" || name == "Shoes")
                {
                    continue;
                }

                // BakeMesh captures the skinned mesh in its current T-pose, so the collider
                // matches the posed body. Meshes named Top, Bottom or Shoes get no collider.
                var meshCollider = toBake.gameObject.AddComponent<MeshCollider>();
                var collider = new Mesh();
                toBake.BakeMesh(collider);
                meshCollider.sharedMesh = collider;
                colliders.Add(meshCollider);
            }

            foreach (var point in contactPoints)
            {
                point.RaycastOn(pointsOffset);
            }

            // Only the MeshCollider components added above are destroyed.
            foreach (var collider in colliders)
            {
                Destroy(collider);
            }

            model.transform.position = Vector3.zero;
        }
    }
}
