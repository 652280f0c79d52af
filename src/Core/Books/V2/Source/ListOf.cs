/*
 * Wrapper for JSON whose array sits under an "Items" key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class ListOf<T>
    {
        [JsonProperty(PropertyName = "Items")]
        public List<T> Items;

        /// <summary>
        /// Returns the same list instance, not a copy; converting a null wrapper throws.
        /// </summary>
        public static implicit operator List<T>(ListOf<T> list) => list.Items;
    }
}
