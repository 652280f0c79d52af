/*
 * Builds the check-ups for one status instance by copying reference check-ups from a DbRef. It
 * follows the tree described in a StatusInstanceJson, so the result's shape comes from the JSON
 * and not from the reference tree. It then flattens that tree into an id lookup.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books.V2;
using Core.Common;

namespace Core.Books
{
    public class StatusInstance
    {
        public readonly List<CheckUpRef> CheckUps;
        public readonly Dictionary<string, CheckUpRef> CheckUpsById;
        /// <summary>
        /// CheckUps must be assigned before InitializeCheckUpsById, which reads it.
        /// </summary>
        public StatusInstance(DbRef dbRef, StatusInstanceJson json)
        {
            CheckUps = CopyCheckUps(dbRef.CheckUpsRef, json.fullStatusJson.checkUpsJson);
            CheckUpsById = InitializeCheckUpsById();
        }

        private Dictionary<string, CheckUpRef> InitializeCheckUpsById()
        {
            var results = new Dictionary<string, CheckUpRef>();
            foreach (var checkup in CheckUps)
            {
                AddChildrenToDic(checkup, results);
            }

            return results;
        }

        /// <summary>
        /// Adds the node, its children, and then recurses into each grandchild, so every descendant
        /// is indexed. Dictionary.Add throws ArgumentException if one id appears twice anywhere in
        /// the copied trees.
        /// </summary>
        private static void AddChildrenToDic(CheckUpRef predicate, Dictionary<string, CheckUpRef> results)
        {
            results.Add(predicate.Id, predicate);
            foreach (var subChildren in predicate.Children)
            {
                results.Add(subChildren.Id, subChildren);
                foreach (var subTestChildren in subChildren.Children)
                {
                    AddChildrenToDic(subTestChildren, results);
                }
            }
        }

        private static List<CheckUpRef> CopyCheckUps(CheckUpsRef @ref,
            List<StatusInstanceJson.FullStatusJson.FullCheckUpJson> checkUpJson)
        {
            return checkUpJson.Select(checkUp => CopyCheckUp(@ref, checkUp)).ToList();
        }

        /// <summary>
        /// Copies the reference node without its children, then attaches recursive copies of the
        /// children listed in the JSON, so each instance gets its own nodes.
        /// </summary>
        private static CheckUpRef CopyCheckUp(CheckUpsRef @ref,
            StatusInstanceJson.FullStatusJson.FullCheckUpJson instruction)
        {
            var checkUp =
                @ref.CheckUpsById[instruction.id].GetCopyWithoutChildren();
            foreach (var instructionChild in instruction.children)
            {
                checkUp.AddChild(CopyCheckUp(@ref, instructionChild));
            }

            return checkUp;
        }
    }
}
