// Stands in for Zenject's PlaceholderFactory classes: a plain stand-in written from this program's callers.
// A factory bound with DiContainer.BindFactory builds each value through the container; the Create
// parameters are passed as extra arguments (matched by type) to the value's constructor or [Inject] members.
using System.Collections.Generic;

namespace Zenject
{
    internal interface IPlaceholderFactory
    {
        void SetCreator(System.Func<List<TypeValuePair>, object> creator);
    }

    public abstract class PlaceholderFactoryBase<TValue> : IFactory, IPlaceholderFactory
    {
        // Set by the container when the factory binding creates this factory.
        private System.Func<List<TypeValuePair>, object> Creator;

        void IPlaceholderFactory.SetCreator(System.Func<List<TypeValuePair>, object> creator)
        {
            Creator = creator;
        }

        protected TValue CreateInternal(List<TypeValuePair> args)
        {
            if (Creator == null)
            {
                throw new ZenjectException("Factory '" + GetType().FullName
                                           + "' was not created through a BindFactory binding, so it cannot build '"
                                           + typeof(TValue).FullName + "'.");
            }

            return (TValue)Creator(args);
        }
    }

    public class PlaceholderFactory<TValue> : PlaceholderFactoryBase<TValue>, IFactory<TValue>
    {
        public virtual TValue Create()
        {
            return CreateInternal(new List<TypeValuePair>());
        }
    }

    public class PlaceholderFactory<TParam1, TValue> : PlaceholderFactoryBase<TValue>, IFactory<TParam1, TValue>
    {
        public virtual TValue Create(TParam1 param1)
        {
            return CreateInternal(new List<TypeValuePair> { new TypeValuePair(typeof(TParam1), param1) });
        }
    }

    public class PlaceholderFactory<TParam1, TParam2, TValue> : PlaceholderFactoryBase<TValue>, IFactory<TParam1, TParam2, TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2)
        {
            return CreateInternal(new List<TypeValuePair>
            {
                new TypeValuePair(typeof(TParam1), param1), new TypeValuePair(typeof(TParam2), param2)
            });
        }
    }

    public class PlaceholderFactory<TParam1, TParam2, TParam3, TValue> : PlaceholderFactoryBase<TValue>, IFactory<TParam1, TParam2, TParam3, TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2, TParam3 param3)
        {
            return CreateInternal(new List<TypeValuePair>
            {
                new TypeValuePair(typeof(TParam1), param1), new TypeValuePair(typeof(TParam2), param2),
                new TypeValuePair(typeof(TParam3), param3)
            });
        }
    }
}
