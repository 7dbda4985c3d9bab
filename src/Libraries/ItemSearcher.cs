using System;
using System.Collections.Generic;
using System.Xml;

namespace AOUtils.Libraries
{
    /// <summary>
    /// Finds the items that raise a skill and that the character may wear.
    /// </summary>
    public class ItemSearcher
    {
        public event EventHandler<ProgressUpdateEventArgs> ProgressUpdate;
        public event EventHandler<ItemFoundEventArgs> ItemFound;
        public event EventHandler<EventArgs> SearchFinished;

        /// <summary>
        /// Runs on its own thread with a SearchCriteria. Raises ItemFound for each found item,
        /// highest value of the skill first, then SearchFinished.
        /// </summary>
        public void Search(object criteria)
        {
            SearchCriteria searchCriteria = (SearchCriteria)criteria;
            string skill = searchCriteria.Skill;
            XmlNodeList itemElements = searchCriteria.Xml.DocumentElement.SelectNodes("item");
            List<OptimizedItem> found = new List<OptimizedItem>();
            List<int> foundValues = new List<int>();

            for (int i = 0; i < itemElements.Count; i++)
            {
                OptimizedItem item = new OptimizedItem((XmlElement)itemElements[i]);
                Dictionary<string, int> values = item.GetSkillValues();
                if (values.ContainsKey(skill) && (!item.Social || searchCriteria.UseSocial) && MeetsRequirements(item.Requirements, searchCriteria))
                {
                    item.SortSkill = skill;

                    // Inserts after every item of an equal or higher value, so ties keep the
                    // order of the data.
                    int position = 0;
                    while (position < found.Count && foundValues[position] >= values[skill])
                        position++;
                    found.Insert(position, item);
                    foundValues.Insert(position, values[skill]);
                }
                OnProgressUpdate(string.Empty, (i + 1) * 100 / itemElements.Count);
            }

            OnProgressUpdate(found.Count + " items found", 100);
            foreach (OptimizedItem item in found)
                if (ItemFound != null)
                    ItemFound(this, new ItemFoundEventArgs(item));
            if (SearchFinished != null)
                SearchFinished(this, EventArgs.Empty);
        }

        /// <summary>
        /// Joins the requirements left to right, each by the ChildOp of the one before it.
        /// </summary>
        static bool MeetsRequirements(List<OptimizedRequirement> requirements, SearchCriteria criteria)
        {
            bool result = true;
            for (int i = 0; i < requirements.Count; i++)
            {
                bool met = IsMet(requirements[i], criteria);
                if (i == 0)
                    result = met;
                else if (requirements[i - 1].ChildOp == ChildOperator.Or)
                    result = result || met;
                else
                    result = result && met;
            }
            return result;
        }

        /// <summary>
        /// Level compares numbers and Profession, Breed and Faction compare names. The form asks
        /// for no other statistic, so one on any other counts as met.
        /// </summary>
        static bool IsMet(OptimizedRequirement requirement, SearchCriteria criteria)
        {
            int comparison;
            if (requirement.Statistic == "Level")
                comparison = criteria.Level.CompareTo(int.Parse(requirement.Value));
            else if (requirement.Statistic == "Profession")
                comparison = string.CompareOrdinal(criteria.Profession.ToString(), requirement.Value);
            else if (requirement.Statistic == "Breed")
                comparison = string.CompareOrdinal(criteria.Breed.ToString(), requirement.Value);
            else if (requirement.Statistic == "Faction")
                comparison = string.CompareOrdinal(criteria.Faction.ToString(), requirement.Value);
            else
                return true;

            switch (requirement.Operator)
            {
                case Operator.Equal:
                    return comparison == 0;
                case Operator.NotEqual:
                    return comparison != 0;
                case Operator.LessThan:
                    return comparison < 0;
                default:
                    return comparison > 0;
            }
        }

        void OnProgressUpdate(string message, int percent)
        {
            if (ProgressUpdate != null)
                ProgressUpdate(this, new ProgressUpdateEventArgs(message, percent));
        }
    }
}
