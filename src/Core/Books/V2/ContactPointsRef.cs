/*
 * Keeps the adult and child contact points built from the loader's Cp rows. Every UpdateRef call
 * replaces the contents of both lists while keeping the same list instances.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Common;
using Source = Core.Books.V2.Source;

namespace Core.Books.V2
{
    public class ContactPointsRef
    {
        public readonly List<ContactPointRef> AdultPoints = new List<ContactPointRef>();
        public readonly List<ContactPointRef> ChildPoints = new List<ContactPointRef>();

        public void UpdateRef(Source.IDbSourceLoader sourceLoader)
        {
            UpdateRef(sourceLoader.Data.AdultCpList, sourceLoader.Data.ChildCpList);
        }

        public void UpdateRef(List<Source.Cp> adultCpList, List<Source.Cp> childCpList)
        {
            AdultPoints.Clear();
            adultCpList.Select(ContactPointRef.From).ForEach(cp => AdultPoints.Add(cp));
            ChildPoints.Clear();
            childCpList.Select(ContactPointRef.From).ForEach(cp => ChildPoints.Add(cp));
        }

        /// <summary>
        /// Only adult points are included, and ToDictionary throws if two adult points share an id.
        /// The result has the id-to-name shape that CheckUpsRef.UpdateRef takes.
        /// </summary>
        public Dictionary<int, string> GetNamesById()
        {
            return AdultPoints.ToDictionary(point => point.Id, point => point.Name);
        }
    }
}
