/*
 * xUnit tests of loading and searching items. Two read the shipped items.xml through ItemsHandler,
 * and the rest build small documents with the Item, Document, Criteria and Search helpers and
 * drive ItemSearcher or OptimizedItem directly. Criteria fixes a level 20 Atrox Clan Soldier,
 * against which each requirement case is judged. Search collects the items that ItemFound reports,
 * in their order.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using AOUtils.Libraries;
using Xunit;

namespace Libraries.Tests
{
    public class ItemsTests
    {
        [Fact]
        public void LoadResourcesReadsTheShippedItemsAndTheirSkills()
        {
            ItemsHandler handler = new ItemsHandler();
            List<int> percents = new List<int>();
            bool loaded = false;
            handler.ProgressUpdate += delegate(object sender, ProgressUpdateEventArgs e) { percents.Add(e.Number); };
            handler.ResourcesLoaded += delegate(object sender, EventArgs e) { loaded = true; };

            handler.LoadResources();

            Assert.True(loaded);
            // Skills come out in ordinal order with each name once, however many items modify it.
            Assert.Equal(new string[] { "Stamina", "Strength", "Treatment" }, handler.Skills);
            Assert.Equal(14, handler.Xml.DocumentElement.SelectNodes("item").Count);
            // The last progress update reports 100, after the per-item ones.
            Assert.Equal(100, percents[percents.Count - 1]);
        }

        [Fact]
        public void SearchRanksTheWearableItemsOfTheSkill()
        {
            ItemsHandler handler = new ItemsHandler();
            handler.LoadResources();
            SearchCriteria criteria = Criteria(handler.Xml, "Strength");
            List<string> events = new List<string>();
            ItemSearcher searcher = new ItemSearcher();
            searcher.ItemFound += delegate(object sender, ItemFoundEventArgs e) { events.Add(e.Item.Name + " " + e.Item.SortSkill); };
            searcher.ProgressUpdate += delegate(object sender, ProgressUpdateEventArgs e) { if (e.Message != string.Empty) events.Add(e.Message); };
            searcher.SearchFinished += delegate(object sender, EventArgs e) { events.Add("finished"); };

            searcher.Search(criteria);

            // The count message comes before any ItemFound because Search reports it once the loop
            // ends; items follow highest Strength first, with ties in data order.
            Assert.Equal(new string[] { "12 items found", "Ring of Might Strength", "Moonlit Cloak Strength", "Heavy Club Strength",
                "Twin Hammer Strength", "Guard Vest Strength", "Atrox Gloves Strength", "Leather Cap Strength", "Twin Pistol Strength",
                "Clan Boots Strength", "Copper Ring Strength", "Hand Implant Strength", "Head Implant Strength", "finished" }, events);
        }

        /// <summary>
        /// Judged against a level 20 Atrox Clan Soldier: 20 &gt; 19 holds and 20 &lt; 20 fails;
        /// Doctor Or Soldier holds on the second; Soldier And level above 50 fails on the level;
        /// NotEqual Atrox fails for an Atrox; an unchecked statistic such as Pistol counts as met.
        /// </summary>
        [Theory]
        [InlineData("<requirement statistic='Level' operator='GreaterThan' value='19' />", true)]
        [InlineData("<requirement statistic='Level' operator='LessThan' value='20' />", false)]
        [InlineData("<requirement statistic='Profession' operator='Equal' value='Doctor' childop='Or' /><requirement statistic='Profession' operator='Equal' value='Soldier' />", true)]
        [InlineData("<requirement statistic='Profession' operator='Equal' value='Soldier' /><requirement statistic='Level' operator='GreaterThan' value='50' />", false)]
        [InlineData("<requirement statistic='Breed' operator='NotEqual' value='Atrox' />", false)]
        [InlineData("<requirement statistic='Faction' operator='Equal' value='Clan' />", true)]
        [InlineData("<requirement statistic='Pistol' operator='GreaterThan' value='900' />", true)]
        public void SearchKeepsOnlyItemsWhoseRequirementsHold(string requirements, bool found)
        {
            // One found item means the requirements held, none means they failed.
            Assert.Equal(found, Search(Item("", requirements, "<argument value='Strength' /><argument value='5' />"), Criteria(null, "Strength")).Count == 1);
        }

        [Fact]
        public void SearchSkipsSocialItemsUnlessAskedAndItemsOfOtherSkills()
        {
            string items = Item(" social='true'", "", "<argument value='Strength' /><argument value='5' />")
                + Item("", "", "<argument value='Stamina' /><argument value='5' />");
            SearchCriteria criteria = Criteria(null, "Strength");

            // The Stamina item is never found since it does not modify Strength, and the social
            // one only once UseSocial is set.
            Assert.Empty(Search(items, criteria));
            criteria.UseSocial = true;
            Assert.Single(Search(items, criteria));
        }

        [Fact]
        public void SearchFinishesWhenNothingIsFound()
        {
            ItemSearcher searcher = new ItemSearcher();
            bool finished = false;
            searcher.SearchFinished += delegate(object sender, EventArgs e) { finished = true; };

            // An empty items element gives no item nodes, so the loop and its percent division by
            // the count never run, and SearchFinished still fires.
            searcher.Search(Criteria(Document(""), "Strength"));

            Assert.True(finished);
        }

        [Fact]
        public void ABonusUnderAConditionCountsInSkillValuesButNotInAbsoluteOnes()
        {
            // The closing and reopening tags in the arguments string add a second, Self target
            // beside the Character one. Strength sums 4 and the conditional 6 to 10, while the
            // absolute value keeps only the 4.
            OptimizedItem item = new OptimizedItem(Document(Item("", "",
                "<argument value='Strength' /><argument value='4' /><argument value='Strength'><requirement statistic='Stamina' operator='GreaterThan' value='100' /></argument><argument value='6' />"
                + "</target><target type='Self'><argument value='Agility' /><argument value='2' />")).DocumentElement["item"]);

            Assert.Equal(10, item.GetSkillValues()["Strength"]);
            Assert.Equal(2, item.GetSkillValues()["Agility"]);
            Assert.Equal(4, item.GetAbsoluteSkillValues()["Strength"]);
        }

        [Fact]
        public void ItemsCompareByTheirValueOfTheSortSkill()
        {
            // Strength 2 with Stamina 9 ranks below Strength 7, so items[0] is the 7: the
            // operators compare only the SortSkill value that the search set.
            List<OptimizedItem> items = Search(Item("", "", "<argument value='Strength' /><argument value='2' /><argument value='Stamina' /><argument value='9' />")
                + Item("", "", "<argument value='Strength' /><argument value='7' />"), Criteria(null, "Strength"));

            Assert.True(items[0] > items[1]);
            Assert.True(items[1] < items[0]);
            Assert.False(items[1] > items[0]);
        }

        static string Item(string attributes, string requirements, string arguments)
        {
            // Builds one Head item on the Clothing page whose Modify function has a single
            // Character target holding the given arguments.
            return "<item id='1' name='Test' ql='1' slot='Head' page='Clothing'" + attributes + ">" + requirements
                + "<onwear><function type='Modify'><target type='Character'>" + arguments + "</target></function></onwear></item>";
        }

        static XmlDocument Document(string items)
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml("<items>" + items + "</items>");
            return xml;
        }

        static SearchCriteria Criteria(XmlDocument xml, string skill)
        {
            SearchCriteria criteria = new SearchCriteria();
            criteria.Breed = Breed.Atrox;
            criteria.Profession = Professions.Soldier;
            criteria.Faction = Faction.Clan;
            criteria.Level = 20;
            criteria.Skill = skill;
            criteria.Xml = xml;
            return criteria;
        }

        static List<OptimizedItem> Search(string items, SearchCriteria criteria)
        {
            // Replaces any document the criteria held with one built from the given items.
            criteria.Xml = Document(items);
            List<OptimizedItem> found = new List<OptimizedItem>();
            ItemSearcher searcher = new ItemSearcher();
            searcher.ItemFound += delegate(object sender, ItemFoundEventArgs e) { found.Add(e.Item); };
            searcher.Search(criteria);
            return found;
        }
    }
}
