/*
 * Holds the Brayden device settings and BLE scanning parameters, which come either from
 * Newtonsoft.Json filling the two private lists or from InitHardcoded building them in code. After
 * either source fills the lists, CreateDictionaries must run to index both lists by ID into the
 * public dictionaries. The dictionaries are never cleared, so each ID keeps the first object added
 * under it. Each setting carries a title, a MinValue to MaxValue range, a current CoefValue and a
 * blocked flag stored as a string.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Core.Common;
using Newtonsoft.Json;
using UnityEngine;


namespace Core.Books
{
    /// <summary>
    /// A new instance has both private lists null, so one of the two fill paths must run before
    /// CreateDictionaries.
    /// </summary>
    public class BraydenSettingsBook
    {
        /// <summary>
        /// Settings by ID, filled only by CreateDictionaries and empty until that call.
        /// </summary>
        public readonly Dictionary<string, BraydenSettingParameter> BraydenSettingParametersByID = new();
        /// <summary>
        /// Scanning parameters by ID, filled the same way.
        /// </summary>
        public readonly Dictionary<string, BleScanningParameter> BleScanningParametersByID = new();
        /// <summary>
        /// Source list for BraydenSettingParametersByID; Newtonsoft.Json sets this private field
        /// because of its JsonProperty attribute, reading the "SettingsParameters" key.
        /// </summary>
        [JsonProperty(PropertyName = "SettingsParameters")] private List<BraydenSettingParameter> _settings;
        /// <summary>
        /// Source list for BleScanningParametersByID, read from the "ScanParameters" key.
        /// </summary>
        [JsonProperty(PropertyName = "ScanParameters")] private List<BleScanningParameter> _scanningParameters;

        /// <summary>
        /// Инициализация настроек Брейдена. Используется для случаев с работой без бэкенда(локальные тесты, кнопки по умолчанию при неудаче подгрузки данных с бэка) 
        /// </summary>
        public void InitHardcoded()
        {
            // This replaces any list set earlier but does not reset the dictionaries, so entries
            // already indexed under the same IDs stay and the new ones are logged as duplicates.
            _settings = new List<BraydenSettingParameter>
            {
                new()
                {
                    // Each entry pairs a current CoefValue with the MinValue to MaxValue range it
                    // belongs to, e.g. DepthCoefficient holds 17.8 within 15 to 25. A
                    // BlockedStringValue of "1" marks an entry as blocked through IsBlocked, as
                    // for MaxFrequencyNorma, DecompressionMaxDepth and the two required cycle
                    // counts.
                    ID = "DepthCoefficient",
                    Title = "Укажите значение коэффициента для расчета глубины компрессии",
                    MinValue = 15,
                    MaxValue = 25,
                    CoefValue = 17.8f,
                    BlockedStringValue = string.Empty,
                },
                new()
                {
                    ID = "MinDepthNorma",
                    Title = "Укажите значение минимального значения нормы глубины компрессии",
                    MinValue = 4,
                    MaxValue = 6,
                    CoefValue = 5,
                    BlockedStringValue = string.Empty,
                },
                new()
                {
                    ID = "MaxDepthNorma",
                    Title = "Укажите значение максимального значения нормы глубины компрессии",
                    MinValue = 6,
                    MaxValue = 6.5f,
                    CoefValue = 6,
                    BlockedStringValue = string.Empty,
                },
                new()
                {
                    ID = "MinFrequencyNorma",
                    Title = "Укажите значение минимального значения частоты выполнения компрессий",
                    MinValue = 58,
                    MaxValue = 65,
                    CoefValue = 100,
                    BlockedStringValue = string.Empty,
                },
                new()
                {
                    ID = "MaxFrequencyNorma",
                    Title = "Укажите значения максимального значения частоты выполнения компрессий",
                    MinValue = 115,
                    MaxValue = 130,
                    CoefValue = 120,
                    BlockedStringValue = "1",
                },
                new()
                {
                    ID = "DecompressionFinishByte",
                    Title =
                        "Укажите значение байта, при достижении которого компрессия будет считаться завершенной и начата обработка декомпрессии",
                    MinValue = 0,
                    MaxValue = 4,
                    CoefValue = 0,
                    BlockedStringValue = string.Empty,
                },
                new()
                {
                    ID = "DecompressionMaxDepth",
                    Title =
                        "Укажите максимальное значение глубины, при которой декомпрессия будет считаться корректной",
                    MinValue = 0,
                    MaxValue = 1,
                    CoefValue = 0,
                    BlockedStringValue = "1",
                },
                new()
                {
                    ID = "CapacityCoefficient",
                    Title =
                        "Укажите значение коэффициента для расчета объема вдоха",
                    MinValue = 16,
                    MaxValue = 22,
                    CoefValue = 20,
                    BlockedStringValue = string.Empty,
                },
                new()
                {
                    ID = "ExhalationFinishByte",
                    Title =
                        "Укажите значение байта, при достижении которого выдох будет считаться завершенным и начата обработка вдоха",
                    MinValue = 0,
                    MaxValue = 4,
                    CoefValue = 0,
                    BlockedStringValue = string.Empty,
                },
                new()
                {
                    ID = "CapacityMinNorma",
                    Title =
                        "Укажите Минимальное значение нормы объема вдоха",
                    MinValue = 400,
                    MaxValue = 550,
                    CoefValue = 500,
                    BlockedStringValue = string.Empty,
                },
                new()
                {
                    ID = "CapacityMaxNorma",
                    Title =
                        "Укажите Максимальное значение нормы объема вдоха",
                    MinValue = 580,
                    MaxValue = 700,
                    CoefValue = 600,
                    BlockedStringValue = string.Empty,
                },

                new()
                {
                    ID = "ExhalationCapacityMaxNorma",
                    Title =
                        "Укажите Максимальное значение объема (в миллилитрах), при котором выдох считается корректным",
                    MinValue = 0,
                    MaxValue = 50,
                    CoefValue = 30,
                    BlockedStringValue = string.Empty,
                },
                new()
                {
                    ID = "DelayAfterDecompressionMaxNorma",
                    Title =
                        "Укажите Максимальное значение длительности задержки (в секундах) после завершения последней декомпрессии и началом вдоха в рамках текущего цикла",
                    MinValue = 0,
                    MaxValue = 2,
                    CoefValue = 2,
                    BlockedStringValue = string.Empty,
                },
                new()
                {
                    ID = "DelayBetweenFirstSecondInhalationsMinNorma",
                    Title =
                        "Укажите Минимальное значение нормы длительности задержки (в секундах) между вдохами в рамках текущего цикла",
                    MinValue = 2,
                    MaxValue = 2,
                    CoefValue = 2,
                    BlockedStringValue = string.Empty,
                },
                new()
                {
                    ID = "DelayBetweenFirstSecondInhalationsMaxNorma",
                    Title =
                        "Укажите Максимальное значение нормы длительности задержки (в секундах) между вдохами в рамках текущего цикла",
                    MinValue = 4,
                    MaxValue = 4,
                    CoefValue = 4,
                    BlockedStringValue = string.Empty,
                },
                new()
                {
                    ID = "InhalationDurationMinNorma",
                    Title =
                        "Укажите Минимальное значение нормы длительности одного вдоха (в секундах)",
                    MinValue = 0.4f,
                    MaxValue = 0.6f,
                    CoefValue = 0.5f,
                    BlockedStringValue = string.Empty,
                },
                new()
                {
                    ID = "InhalationDurationMaxNorma",
                    Title =
                        "Укажите Максимальное значение нормы длительности одного вдоха (в секундах)",
                    MinValue = 1.2f,
                    MaxValue = 1.6f,
                    CoefValue = 1.5f,
                    BlockedStringValue = string.Empty,
                },
                new()
                {
                    ID = "CycleRequiredCompressionsCount",
                    Title =
                        "Укажите Необходимое количество завершенных компрессий в рамках одного цикла",
                    MinValue = 30,
                    MaxValue = 30,
                    CoefValue = 30,
                    BlockedStringValue = "1",
                },
                new()
                {
                    ID = "CycleRequiredVentilationsCount",
                    Title =
                        "Укажите Необходимое количество завершенных вентиляций в рамках одного цикла",
                    MinValue = 2,
                    MaxValue = 2,
                    CoefValue = 2,
                    BlockedStringValue = "1",
                },
                new()
                {
                    ID = "CycleTransitionDelayMinNorma",
                    Title =
                        "Укажите Минимальное значение нормы длительности задержки (в секундах) между стартом последней компрессии первого цикла и первой компрессии второго цикла",
                    MinValue = 4,
                    MaxValue = 4,
                    CoefValue = 4,
                    BlockedStringValue = string.Empty,
                },
                new()
                {
                    ID = "CycleTransitionDelayMaxNorma",
                    Title =
                        "Укажите Максимальное значение нормы длительности задержки (в секундах) между стартом последней компрессии первого цикла и первой компрессии второго цикла",
                    MinValue = 8,
                    MaxValue = 8,
                    CoefValue = 8,
                    BlockedStringValue = string.Empty,
                },
            };
            // Scanning values are stored as strings, even the numeric ScanTime of "5", so any
            // numeric use needs parsing.
            _scanningParameters = new()
            {
                new()
                {
                    // These IDs become the keys of BleScanningParametersByID once
                    // CreateDictionaries runs.
                    ID = "ScanTime",
                    ParameterValue = "5",
                },
                new()
                {
                    ID = "FilterName",
                    ParameterValue = "Brayden",
                },
            };
            
            // Without this call the hardcoded lists could not be reached through the ID
            // dictionaries.
            CreateDictionaries();
        }
        
        /// <summary>
        /// Дополнительное и необходимое довведение данных при загрузке из JSON на основе сгенерированных полей
        /// </summary>
        public void CreateDictionaries()
        {
            // Both lists must be non-null here: a JSON payload without "SettingsParameters" or
            // "ScanParameters" leaves a list null, and this foreach then throws a
            // NullReferenceException.
            foreach (var param in _settings)
            {
                // An entry is indexed only when its ID passes IsCorrect and is not already a key.
                // If two entries share an ID, the first is kept and the second is logged rather
                // than thrown.
                if (param.ID.IsCorrect() && !BraydenSettingParametersByID.ContainsKey(param.ID))
                {
                    BraydenSettingParametersByID.TryAdd(param.ID, param);
                }
                else
                {
                    // A bad or repeated ID is reported and skipped, and loading continues with the
                    // remaining entries.
                    Debug.LogError("[BraydenSettings] Can't add Parameter key: " + param.ID + ". Reason: key is incorrect or duplicated with other key.");
                }
            }

            foreach (var param in _scanningParameters)
            {
                // Same rule as for settings: the first valid ID is kept and later repeats are
                // logged.
                if (param.ID.IsCorrect() && !BleScanningParametersByID.ContainsKey(param.ID))
                {
                    BleScanningParametersByID.TryAdd(param.ID, param);
                }
                else
                {
                    Debug.LogError("[BraydenSettings] Can't add ScanParameter key: " + param.ID + ". Reason: key is incorrect or duplicated with other key.");
                }
            }
        }
        
        /// <summary>
        /// One settings entry; the snake_case JSON keys map to fields through JsonProperty.
        /// </summary>
        [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
        public class BraydenSettingParameter
        {
            /// <summary>
            /// Key in BraydenSettingParametersByID; it must pass IsCorrect for the entry to be
            /// indexed.
            /// </summary>
            [JsonProperty(PropertyName = "id")] public string ID;
            [JsonProperty(PropertyName = "title")] public string Title;
            /// <summary>
            /// Bounds and value are floats, so fractional settings such as 0.4 or 17.8 fit.
            /// </summary>
            [JsonProperty(PropertyName = "min_value")] public float MinValue;
            [JsonProperty(PropertyName = "max_value")] public float MaxValue;
            [JsonProperty(PropertyName = "value")] public float CoefValue;
            /// <summary>
            /// The is_blocked field arrives as a string, not a bool.
            /// </summary>
            [JsonProperty(PropertyName = "is_blocked")] public string BlockedStringValue;
            /// <summary>
            /// True only when the string passes IsCorrect and equals exactly "1"; "0", "true" or an
            /// empty string give false.
            /// </summary>
            public bool IsBlocked => BlockedStringValue.IsCorrect() && BlockedStringValue == "1";
        }

        /// <summary>
        /// One BLE scan setting: an ID and a string value.
        /// </summary>
        [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
        public class BleScanningParameter
        {
            [JsonProperty(PropertyName = "id")] public string ID;
            [JsonProperty(PropertyName = "value")] public string ParameterValue;
        }
    }
}
