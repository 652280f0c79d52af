using System.Collections.Generic;
using System.Threading;
using Core.Api.Files.Download;
using Core.Common;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Books.V2.Source
{
    public interface IDbSourceLoaderRepository
    {
        UniTask<Res> Load(LoadSource loadSource, DbSourceLoaderData data,
                          CancellationToken cancellationToken);

        /// <summary>
        /// Builds download configs only for books the current task needs; books whose instruction
        /// is None are skipped entirely.
        /// </summary>
        static List<JsonFileUpdateConfig> GenerateConfigs(DbSourceLoaderData data,
                                                          Dictionary<string, string> bookPaths,
                                                          Language language)
        {
            var result = new List<JsonFileUpdateConfig>();

            var lang = language.CurrentLanguage;
            // Each key is both the lookup for the object-set instruction and the key passed to the
            // resulting config.
            foreach ((var key, var path) in bookPaths)
            {
                //если параметры синхронизации книги (из scenario_type и extended_download_info)
                //не нужны для подготовки сценария текущей задачи, то не синхронизируем книгу
                var objSetInstruction = data.GetObjectSetInstruction(key);
                // Skipping here means the book is never synced, so later lookups for it must cope
                // with its absence.
                if (objSetInstruction.IsNone()) continue;

                //форматируем пути с учетом языка: 
                var localeBookPath = path.Replace("LangTag", lang.LanguageCode);

                //добавляем в итоговый список:
                result.Add(JsonFileUpdateConfig.ForDb(localeBookPath, key));
            }

            // Empty when bookPaths is empty or no book is needed; order follows dictionary
            // enumeration.
            return result;
        }
    }
}
