/*
 * Builds and tracks contact points and their markers. Init creates one point object per adult
 * point from the database, keyed by name. ActivatePoints then puts a marker on each point named by
 * the given check-ups, dimming markers for check-ups already marked visited in the current set.
 * Visited ids are kept per check-up set for the session, keyed by a hash of that set's ids, so
 * ActivatePoints must run before MarkPointVisited. ClearAreaTargets removes only markers, while
 * Clear also destroys the points and forgets visited state.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books.V2;
using Core.PlayerManager;
using UnityEngine;
using Zenject;

namespace Core.Abcde.ContactPoints
{
    public class ContactPointManager : MonoBehaviour
    {
        [SerializeField] private AreaTarget areaTargetPrefab;
        [SerializeField] private Core.Diagnostic.ContactPoint pointPrefab;
        [SerializeField] private Transform pointsRoot;
        
        [Inject] private DbRef _dbRef;
        [Inject] private IPlayerManager _playerManager;


        /// <summary>
        /// Markers currently shown. Their object names equal the point names, which the duplicate
        /// check and the name lookup rely on.
        /// </summary>
        private readonly List<AreaTarget> _areaTargets = new List<AreaTarget>();
        public readonly Dictionary<string, Core.Diagnostic.ContactPoint> ContactPoints = new Dictionary<string, Core.Diagnostic.ContactPoint>();


        /// <summary>
        /// Maps a check-up set hash to the visited ids recorded for it. _currentVisitedPointsIds
        /// aliases the entry for the set last passed to ActivatePoints, so MarkPointVisited
        /// additions land in that dictionary entry.
        /// </summary>
        private readonly Dictionary<string, List<string>> _sessionVisitedPoints =
            new Dictionary<string, List<string>>();

        private List<string> _currentVisitedPointsIds;

        public void Init()
        {
            ContactPoints.Clear();

            //Добавляем точки из Книги и расставляем позиции точек согласно блюпринту
            foreach (var point in _dbRef.ContactPointsRef.AdultPoints)
            {
                // Two database points with the same name stop initialisation with an exception,
                // after logging it.
                if (ContactPoints.ContainsKey(point.Name))
                {
                    string str = "[ContactPointManager] -> FOUND DUPLICATE POINT -> " + point.Id;
                    Debug.LogError(str);
                    throw new System.Exception(str);
                }

                var t = Instantiate(pointPrefab, pointsRoot);
                t.pointName = point.Name;
                t.bone = point.Bone;
                t.humanBone = point.HumanBone;
                t.name = point.Name;
                var trans = t.transform;
                trans.position = point.Position;
                trans.eulerAngles = point.Rotation;
                ContactPoints.Add(point.Name, t);
            }
        }

        /// <summary>
        /// Hashes the ids joined in list order with no separator, so the same check-ups in another
        /// order give a different key.
        /// </summary>
        private static string HashFromListOfPhysicalPoints(List<CheckUpRef> points)
        {
            return Hash128
                .Compute(points.Aggregate("", (current, point) => current + point
                    .Id)).ToString();
        }

        public void ActivatePoints(List<CheckUpRef> points)
        {
            var hash = HashFromListOfPhysicalPoints(points);
            if (!_sessionVisitedPoints.TryGetValue(hash, out _currentVisitedPointsIds))
            {
                _currentVisitedPointsIds = new List<string>();
                _sessionVisitedPoints.Add(hash, _currentVisitedPointsIds);
            }

            foreach (var checkUpRef in points)
            {
                foreach (var pointName in checkUpRef.ContactPointNames)
                {
                    if (!ContactPoints.TryGetValue(pointName, out var point))
                    {
                        Debug.LogError(
                            "Point with id " + checkUpRef.Id + " does not have bone named " +
                            pointName + " present in ContactPoints");
                        continue;
                    }

                    // A point shared by several check-ups gets only one marker.
                    if (_areaTargets.Any(at => at.gameObject.name == point.name))
                        continue;

                    var areaTarget = SetupAreaTarget(point.gameObject, true);
                    _areaTargets.Add(areaTarget);
                    areaTarget.gameObject.SetActive(true);
                    // The dim check compares check-up ids, so the ids passed to MarkPointVisited
                    // are matched against check-up ids here, not point names.
                    if (_currentVisitedPointsIds.Contains(checkUpRef.Id))
                        areaTarget.SetSpriteRendererTransparent();
                }
            }
        }

        public AreaTarget SetupAreaTarget(GameObject contactPoint, bool lookAtCam)
        {
            var areaTarget = Instantiate(areaTargetPrefab, pointsRoot);
            var trans = areaTarget.transform;
            var cpTrans = contactPoint.transform;
            trans.position = cpTrans.position;
            trans.eulerAngles = cpTrans.eulerAngles;
            // Lifts the marker 0.008 world units along its own up axis.
            trans.Translate(areaTarget.transform.up * 0.008f, Space.World);
            areaTarget.TurnOn(_playerManager.GetCamera(), contactPoint.name, lookAtCam);
            // Reparenting comes after placement and keeps the world position, so the marker
            // follows the point's parent from then on.
            trans.SetParent(cpTrans.parent);
            return areaTarget;
        }

        public void MarkPointVisited(string pointId)
        {
            _currentVisitedPointsIds.Add(pointId);
        }

        public void ClearAreaTargets()
        {
            foreach (var areaTarget in _areaTargets.Where(areaTarget => areaTarget.gameObject))
            {
                areaTarget.gameObject.SetActive(false);
                Destroy(areaTarget.gameObject);
            }

            _areaTargets.Clear();
        }

        public void Clear()
        {
            foreach (var contactPoint in ContactPoints.Values.Where(contactPoint => contactPoint.gameObject))
            {
                Destroy(contactPoint.gameObject);
            }

            ContactPoints.Clear();

            ClearAreaTargets();

            _sessionVisitedPoints.Clear();
        }

        /// <summary>
        /// Matches by object name, which TurnOn set to the point name.
        /// </summary>
        public List<AreaTarget> GetAreaTargetByPointValues(List<string> pointValues)
        {
            return (from areaTarget in _areaTargets
                where pointValues.Contains(areaTarget.name)
                select areaTarget).ToList();
        }
    }
}
