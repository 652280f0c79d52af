/*
 * Holds one check table from JSON: its id and the flat, ordered list of actions that
 * CheckTableTracker later splits into sections.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Books.V2.Source
{
    public class CheckTable
    {
        [JsonProperty(PropertyName = "id")]
        public int Id;
        [JsonProperty(PropertyName = "actions")]
        public List<CheckTableAction> Actions;
    }
}
