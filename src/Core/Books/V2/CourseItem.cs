/*
 * Base of course entries: an id plus a check of whether the entry opens only after a given time.
 */
using System;
using Core.Common;

namespace Core.Books.V2
{
    public abstract class CourseItem
    {
        public readonly int Id;
        
        public abstract bool AvailableTimeIsAfter(DateTime dateTime);

        protected CourseItem(int id)
        {
            Id = id;
        }
    }
}
