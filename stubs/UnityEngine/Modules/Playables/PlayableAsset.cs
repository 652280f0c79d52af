// Stand-in for UnityEngine.Playables.PlayableAsset: a plain stand-in written from this program's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public virtual double duration { get { return 0; } }
    }
}
