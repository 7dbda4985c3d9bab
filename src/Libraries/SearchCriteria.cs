using System.Xml;

namespace AOUtils.Libraries
{
    public class SearchCriteria
    {
        public Breed Breed { get; set; }
        public Professions Profession { get; set; }
        public Faction Faction { get; set; }
        public string Skill { get; set; }
        public int Level { get; set; }
        public bool UseSocial { get; set; }

        /// <summary>
        /// The loaded item data, read by the search thread.
        /// </summary>
        public XmlDocument Xml { get; set; }
    }
}
