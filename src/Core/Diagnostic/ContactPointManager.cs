/*
 * Builds a table of ContactPoint objects, keyed by point name, from the book's adult or child
 * point list, and spawns AreaTarget markers on the points that check-ups name. Init must run
 * before ActivatePoints, because markers are found by name in contactPoints and use the controller
 * that Init stores. The current marker set is shared state: ActivatePoints, Clear and OnDestroy
 * all empty it through ActivateCurrentSetHelper. Clear runs at the start of Init and again on
 * destroy, so calling Init again replaces both the points and the markers.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books.V2;
using Core.PlayerManager;
using UnityEngine;
using Zenject;

namespace Core.Diagnostic
{
    /// <summary>
    /// Spawns the contact points of the patient's age category from the book and the clickable
    /// markers (AreaTarget) of the check-ups an examination shows.
    /// </summary>
    public class ContactPointManager : MonoBehaviour
    {
        [SerializeField] private ContactPoint pointPrefab;
        [SerializeField] private AreaTarget areaTargetPrefab;
        [SerializeField] private Transform pointsRoot;

        [Inject] private DbRef _dbRef;
        [Inject] private IPlayerManager _playerManager;

        /// <summary>
        /// Keyed by point name; the first point with a given name wins.
        /// </summary>
        public readonly Dictionary<string, ContactPoint> contactPoints = new();

        private readonly List<AreaTarget> _currentSet = new();
        private DiagnosticController _diagnosticController;

        /// <summary>
        /// The adult category gets the adult point set; any other category the child set.
        /// </summary>
        public void Init(string contactPointCategory, DiagnosticController diagnosticController)
        {
            _diagnosticController = diagnosticController;
            // Without this, a second Init would find every name already present and log each point
            // as a duplicate.
            Clear();

            // Falls back to this object's transform when no root is assigned.
            var root = pointsRoot != null ? pointsRoot : transform;
            // Compares against the Adult constant as text, so "1" selects the adult points and
            // "2", any other text or null selects the child points.
            var points = contactPointCategory == ContactPointCategory.Adult.ToString() ? _dbRef.ContactPointsRef.AdultPoints : _dbRef.ContactPointsRef.ChildPoints;
            foreach (var point in points)
            {
                if (contactPoints.ContainsKey(point.Name))
                {
                    // Duplicates are detected by name, but the log shows the point's Id.
                    Debug.LogError("[ContactPointManager] -> FOUND DUPLICATE POINT -> " + point.Id);
                    continue;
                }

                var contactPoint = pointPrefab != null
                    ? Instantiate(pointPrefab, root)
                    : new GameObject(point.Name).AddComponent<ContactPoint>();
                // Parents without keeping the world pose; the next lines then set the world
                // position and rotation from the blueprint.
                contactPoint.transform.SetParent(root, false);
                contactPoint.pointName = point.Name;
                contactPoint.bone = point.Bone;
                contactPoint.humanBone = point.HumanBone;
                contactPoint.name = point.Name;
                contactPoint.transform.position = point.Position;
                contactPoint.transform.eulerAngles = point.Rotation;
                contactPoints.Add(point.Name, contactPoint);
            }
        }

        /// <summary>
        /// Replaces the current set of markers with one marker per contact point of these
        /// check-ups (a point shared by several check-ups gets one marker).
        /// </summary>
        public List<AreaTarget> ActivatePoints(IEnumerable<CheckUpRef> checkUps)
        {
            ActivateCurrentSetHelper(false, true);

            // Distinct merges names repeated across check-ups; empty check-ups leave an empty set.
            foreach (var pointName in checkUps.SelectMany(c => c.ContactPointNames).Distinct())
            {
                if (!contactPoints.TryGetValue(pointName, out var point))
                {
                    Debug.LogError($"[ContactPointManager] No contact point named {pointName}");
                    continue;
                }

                // The marker becomes a sibling of the point, and the point's world pose is copied
                // to it once.
                var areaTarget = areaTargetPrefab != null
                    ? Instantiate(areaTargetPrefab, point.transform.parent)
                    : new GameObject(pointName).AddComponent<AreaTarget>();
                var t = areaTarget.transform;
                t.SetParent(point.transform.parent, false);
                t.position = point.transform.position;
                t.eulerAngles = point.transform.eulerAngles;
                areaTarget.Init(_diagnosticController);
                areaTarget.TurnOn(_playerManager.GetCamera(), pointName);
                _currentSet.Add(areaTarget);
            }

            // Returns a copy, so callers cannot change _currentSet.
            return _currentSet.ToList();
        }

        /// <summary>
        /// Shows or hides the markers of the current set; with clear the set is destroyed.
        /// </summary>
        public void ActivateCurrentSetHelper(bool status, bool clear)
        {
            // Skips markers that were already destroyed elsewhere.
            foreach (var areaTarget in _currentSet.Where(a => a != null))
            {
                areaTarget.gameObject.SetActive(status);
                if (clear)
                {
                    // Destroy takes effect at the end of the frame, so SetActive(false) hides the
                    // marker immediately.
                    Destroy(areaTarget.gameObject);
                }
            }

            if (clear)
            {
                // When only hiding, the list is kept so the markers can be shown again.
                _currentSet.Clear();
            }
        }

        private void Clear()
        {
            ActivateCurrentSetHelper(false, true);
            foreach (var contactPoint in contactPoints.Values.Where(p => p != null))
            {
                Destroy(contactPoint.gameObject);
            }

            contactPoints.Clear();
        }

        /// <summary>
        /// The points may live under pointsRoot, outside this object, so they are destroyed
        /// explicitly here.
        /// </summary>
        private void OnDestroy()
        {
            Clear();
        }
    }
}
