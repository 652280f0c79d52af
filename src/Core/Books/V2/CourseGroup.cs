/*
 * Models a named course group that holds cases, lessons and nested groups, and decides whether the
 * whole group is usable. IsAvailable walks the items recursively and fails on the first case or
 * lesson whose id is missing from the given id sets, logging which item blocked it.
 * AvailableTimeIsAfter requires every item to still be unavailable at the given time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common;
using UnityEngine;

namespace Core.Books.V2
{
    public class CourseGroup : CourseItem
    {
        public readonly string Name;
        public readonly List<CourseItem> Items;
        /// <summary>
        /// Starts as None, and only SetParent changes it, so callers must link parents themselves.
        /// </summary>
        public Opt<CourseGroup> Parent { get; private set; }
        
        public CourseGroup(int id, string name, List<CourseItem> items) : base(id)
        {
            Name = name;
            Items = items;
            Parent = Opt<CourseGroup>.None();
        }

        public void SetParent(CourseGroup parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// Ids are compared as strings, so a case with Id 7 needs "7" in availableScenariosIds.
        /// Items of any other CourseItem type leave the result unchanged, and an empty group is
        /// available.
        /// </summary>
        public bool IsAvailable(IReadOnlyCollection<string> availableScenariosIds, 
            IReadOnlyCollection<string> availableLessonsIds)
        {
            foreach (var courseItem in Items)
            {
                switch (courseItem)
                {
                    case CourseGroup cg:
                        if (!cg.IsAvailable(availableScenariosIds, availableLessonsIds))
                        {
                            Debug.Log($"[T] {Name} - не доступна, потому что дочерняя группа {cg.Name} не доступна");
                            return false;
                        }
                        continue;
                    case CourseContentCase cc:
                        if(!availableScenariosIds.Contains((cc.Id + "")))
                        {
                            Debug.Log($"[CC] {Name} - не доступна, потому что кейс с ID {cc.Id} не доступен");
                            return false;
                        }
                        continue;
                    case CourseContentLesson cl:
                        if(!availableLessonsIds.Contains((cl.Id + "")))
                        {
                            Debug.Log($"[CC] {Name} - не доступна, потому что урок с ID {cl.Id} не доступен");
                            return false;
                        }
                        continue;
                }
            }
            
            Debug.Log($"[CC] {Name} - доступна");
            return true;
        }

        /// <summary>
        /// True only if every item, nested groups included, opens after dateTime; an empty group
        /// gives true, since All holds when there are no items.
        /// </summary>
        public override bool AvailableTimeIsAfter(DateTime dateTime)
        {
            return Items.All(item => item.AvailableTimeIsAfter(dateTime));
        }
    }
}
