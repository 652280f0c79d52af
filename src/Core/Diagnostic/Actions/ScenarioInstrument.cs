/*
 * Base for lockable diagnostic scenario tools that caches the controller's database reference and
 * finds a restriction checkup with its first norm child.
 */
using Core.Books.V2;
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace Core.Diagnostic.Actions
{
    public abstract class ScenarioInstrument : ILockable
    {
        protected readonly DbRef DBRef;
        protected readonly DiagnosticController DiagnosticController;

        public abstract void Lock();
        public abstract void Unlock();
        public abstract void Activate();
        /// <summary>
        /// Subclasses without teardown just yield once before completing.
        /// </summary>
        public virtual async UniTask Deactivate() => await UniTask.Yield();

        protected ScenarioInstrument(DiagnosticController diagnosticController)
        {
            DiagnosticController = diagnosticController;
            DBRef = diagnosticController.DbRef;
        }

        /// <summary>
        /// With checkupNum -1, the first root child whose Id is anywhere in checkupIDs wins;
        /// otherwise only checkupIDs[checkupNum] is matched. Returns (null, null) when nothing
        /// matches, and a null first item when the match has no norm child.
        /// </summary>
        protected (CheckUpRef, CheckUpRef) GetDefaultCheckUps(List<string> checkupIDs, int checkupNum = -1)
        {
            var root = DBRef.CheckUpsRef.CheckUpsById["7765"];
            var restrictionNode = checkupNum == -1
                ? root.Children.FirstOrDefault(x => checkupIDs.Contains(x.Id))
                : root.Children.FirstOrDefault(x => x.Id == checkupIDs[checkupNum]);

            if (restrictionNode is null)
                return (null, null);

            var firstNormNode = restrictionNode.Children.FirstOrDefault(x => x.IsNorm);
            return (firstNormNode, restrictionNode);
        }
    }
}
