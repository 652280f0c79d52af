/*
 * Pairs an adult and a child list of contact points, storing the lists it is given without copying
 * them.
 */
using System.Collections.Generic;

namespace Core.Books.V2
{
    public class ContactPointSet
    {
        public readonly List<ContactPointRef> Adult;
        public readonly List<ContactPointRef> Child;

        public ContactPointSet(List<ContactPointRef> adult, List<ContactPointRef> child)
        {
            Adult = adult;
            Child = child;
        }
    }
}
