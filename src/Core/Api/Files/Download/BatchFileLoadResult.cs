/*
 * Maps a JSON batch of remote file entries keyed by name, and can drop the entries that are
 * missing on the remote.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Api.Files.Download
{
    public class BatchFileLoadResult
    {
        [JsonProperty(PropertyName = "Batch")]
        public Dictionary<string, BatchFileLoadResultItem> Batch;
        
        public void CleanNotExisting()
        {
            // Keys are collected into a list first, because removing from a dictionary while
            // enumerating it throws.
            var itemsToRemove = Batch.Where(kvp => kvp.Value.NotExistsOnRemote).Select(kvp => kvp.Key).ToList();
            foreach (var item in itemsToRemove)
            {
                Batch.Remove(item);
                Debug.Log("[BatchFileLoadResult] File does not exist on remote: " + item);
            }
        }
    }

    public class BatchFileLoadResultItem
    {
        [JsonProperty(PropertyName = "Url")]
        public string Url { get; set; }

        [JsonProperty(PropertyName = "LastModified")]
        public string LastModified { get; set; }

        /// <summary>
        /// An entry counts as missing only when both Url and LastModified are null.
        /// </summary>
        public bool NotExistsOnRemote => Url == null && LastModified == null;
    }
}
