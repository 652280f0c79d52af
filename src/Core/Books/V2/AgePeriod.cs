/*
 * Describes an age range with its gender and contact-point category, readable from JSON or built
 * from an AgePeriodRaw.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books.V2.Source;
using Newtonsoft.Json;

namespace Core.Books.V2
{
    public class AgePeriod
    {
        [JsonProperty("Id")] public readonly int Id;
        [JsonProperty("Name")]  public readonly string Name;
        [JsonProperty("AgeBegin")] public readonly int AgeBegin;
        [JsonProperty("AgeEnd")] public readonly int AgeEnd;
        [JsonProperty("Gender")] public readonly Gender Gender;
        [JsonProperty("ContactPointCategory")]  public readonly int ContactPointCategory;
        
        /// <summary>
        /// Private parameterless constructor marked for Newtonsoft to use when deserializing.
        /// </summary>
        [JsonConstructor] private AgePeriod() { }

        private AgePeriod(int id, string name, int ageBegin, int ageEnd, Gender gender, int contactPointCategory)
        {
            Id = id;
            Name = name;
            AgeBegin = ageBegin;
            AgeEnd = ageEnd;
            Gender = gender;
            ContactPointCategory = contactPointCategory;
        }

        /// <summary>
        /// Resolves the raw GenderId against genderList; First throws InvalidOperationException if
        /// no gender has that id.
        /// </summary>
        public static AgePeriod FromAgePeriodRaw(AgePeriodRaw raw, List<Gender> genderList)
        {
            return new AgePeriod(raw.Id, raw.Name, raw.AgeBegin, raw.AgeEnd,
                genderList.First(g => g.Id == raw.GenderId), raw.ContactPointCategory);
        }
    }
}
