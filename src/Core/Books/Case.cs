/*
 * Abstract base for a case. The constructor sets the identity and classification fields once, the
 * availability, description and download state stay mutable, and each subclass supplies the model,
 * location and type keys.
 */
using  System.Text.RegularExpressions;
using Core.Common;

namespace Core.Books
{
    public abstract class Case
    {
        public readonly string id;
        public readonly string status;
        public readonly string name;
        public readonly string minimalVersion;
        public readonly string[] specializationIds;
        public readonly string[] skillsIds;
        public readonly string[] competencesIds;

        public bool available;
        public string description;

        /// <summary>
        /// Starts empty, so no download outcome is known until something sets it.
        /// </summary>
        public Opt<bool> downloadStatus = Opt<bool>.None();


        protected Case(string id, string status, string name, string minimalVersion, string[] specializationIds,
            string[] skillsIds,
            string[] competencesIds)
        {
            this.id = id;
            this.status = status;
            this.name = name;
            this.minimalVersion = minimalVersion;
            this.specializationIds = specializationIds;
            this.skillsIds = skillsIds;
            this.competencesIds = competencesIds;
        }

        public abstract string GetModelKey();
        public abstract string GetLocationKey();
        public abstract string GetTypeName();

        public string GetNumberInRoundBracketsOrId()
        {
          // Takes the first run of digits in round brackets, so "Angina (12)" gives "12"; a name
          // without one, such as "Angina", falls back to id.
          var match = Regex.Match(name, @"\(([0-9]+)\)");
          return match.Success ? match.Groups[1].Value : id;
        }
    }
}
