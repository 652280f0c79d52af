/*
 * Builds and walks a tree of named nodes that decides which groups become required first. Generate
 * applies the groups' order rules one at a time, each pass applying the first rule that can be
 * applied, until every rule is used. GetFirstIncompleteGroups then searches down from the root for
 * the highest nodes that still hold incomplete groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common;

namespace Modules.Type3.Estimate
{
    public class Node
    {
        public readonly string Name;
        public readonly List<Group> Groups = new List<Group>();
        public readonly List<Node> Children = new List<Node>();

        public static Node Generate(in List<Group> groups)
        {
            var result = new Node("_ROOT");
            var rulesTable = groups.ToDictionary(g => g, g => new List<string>(g.OrderRules));

            // A rule "name" or "name:c1,c2" adds the group to an existing top-level node with that
            // name. Otherwise, when every listed child is already a top-level node, it creates the
            // node and moves those children under it. Only the root's direct children are
            // searched.
            bool ProcessGroupRule(Group group, string rule)
            {
                var split = rule.Split(':');
                var nodeName = split[0];

                var existingNode = result.Children.FirstOrDefault(node => node.Name == nodeName);
                if (existingNode != null)
                {
                    existingNode.Groups.Add(group);
                    return true;
                }


                var children = split.Length == 1 ? new List<string>() : split[1].Split(',').ToList();
                if (children.All(child => result.Children.Any(n => n.Name == child)))
                {
                    var node = new Node(nodeName);
                    node.Groups.Add(group);
                    var nodesToRemove = result.Children.Where(n => children.Contains(n.Name)).ToList();
                    node.Children.AddRange(nodesToRemove);
                    nodesToRemove.ForEach(child => result.Children.Remove(child));
                    result.Children.Add(node);
                    return true;
                }

                return false;
            }

            while (rulesTable.Any())
            {
                var processed = false;
                foreach (var (group, ruleList) in rulesTable)
                {
                    foreach (var rule in ruleList)
                    {
                        if (ProcessGroupRule(group, rule))
                        {
                            // The table has just been changed, so both loops break and the next
                            // pass starts again from the first group.
                            rulesTable[group].Remove(rule);
                            if (rulesTable[group].Count == 0)
                                rulesTable.Remove(group);
                            processed = true;
                            break;
                        }
                    }

                    if (processed)
                        break;
                }

                // A full pass that applies no rule throws instead of looping forever, for example
                // when a rule names a child that never becomes a top-level node.
                if (!processed)
                    throw new Exception("Couldn't process any rule, remaining rules = " +
                                        rulesTable.Sum(g => g.Value.Count));
            }


            return result;
        }

        private Node(string name)
        {
            Name = name;
        }

        /// <summary>
        /// A node's own incomplete groups come before its children's: with rules "a", then "b:a",
        /// b's groups are returned until they are complete, then a's. Distinct drops a group
        /// reached through several children, and the result is empty once all groups are complete.
        /// </summary>
        public List<Group> GetFirstIncompleteGroups()
        {
            var incomplete = Groups.Where(g => g.Incomplete).ToList();
            if (incomplete.Any())
                return incomplete;
            return Children.SelectMany(node => node.GetFirstIncompleteGroups()).Distinct().ToList();
        }
    }
}
