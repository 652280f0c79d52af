/*
 * Immutable pair of a treatment id and its name.
 */
namespace Core.Books
{
    public class Treatment
    {
        public readonly string ID;
        public readonly string Name;
    
        public Treatment(string id, string name)
        {
            ID = id;
            Name = name;
        }
    }
}
