/*
 * A CheckUpRef built from a few values, passing fixed None, false or new default arguments for
 * every other base field.
 */
using Core.Books.V2;
using Core.Common;
using Source = Core.Books.V2.Source;

namespace Core.Abcde.Diagnostic
{
    public class CheckUpRefWrapper: CheckUpRef
    {
        /// <summary>
        /// Uses the given id, name, details and parent, and attaches the optional child through
        /// AddChild after base construction.
        /// </summary>
        public CheckUpRefWrapper(int id, Opt<string> parentId, string name, Opt<string> details, Opt<CheckUpRef> child)
        : base(id,  name,  Opt<string>.None(), Opt<CheckUpStateRef>.None(), false,  false,  Opt<MediaFileRef>.None(),  new(),  details,  parentId, Opt<string>.None(),
            Opt<Source.UnitDataReference>.None(), Opt<Source.UnitData>.None())
        {
            if (child.IsSome(out var checkUpRef))
            {
                AddChild(checkUpRef);
            }
        }

        /// <summary>
        /// Id is -1 and the name empty, so only the parent id carries information.
        /// </summary>
        public CheckUpRefWrapper(string parentId)
        : base(-1, string.Empty, Opt<string>.None(), Opt<CheckUpStateRef>.None(), false,  false,  Opt<MediaFileRef>.None(),  new(), Opt<string>.None(),  (Opt<string>)parentId, Opt<string>.None(),
            Opt<Source.UnitDataReference>.None(), Opt<Source.UnitData>.None())
        {
        }
        
        /// <summary>
        /// Also uses id -1, with a caller-chosen name and an optional parent.
        /// </summary>
        public CheckUpRefWrapper(Opt<string> parentId, string name)
        : base(-1, name,  Opt<string>.None(), Opt<CheckUpStateRef>.None(), false,  false,  Opt<MediaFileRef>.None(),  new(), Opt<string>.None(), parentId, Opt<string>.None(),
            Opt<Source.UnitDataReference>.None(), Opt<Source.UnitData>.None())
        {
        }
    }
}
