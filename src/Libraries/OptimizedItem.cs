using System;
using System.Collections.Generic;
using System.Xml;

namespace AOUtils.Libraries
{
    /// <summary>
    /// One item of items.xml, read from its item element.
    /// </summary>
    public class OptimizedItem
    {
        public OptimizedItem(XmlElement element)
        {
            Id = int.Parse(element.GetAttribute("id"));
            Name = element.GetAttribute("name");
            Ql = int.Parse(element.GetAttribute("ql"));
            Slot = (Slot)Enum.Parse(typeof(Slot), element.GetAttribute("slot"));
            EquipmentPage = (EquipmentPage)Enum.Parse(typeof(EquipmentPage), element.GetAttribute("page"));
            Unique = element.GetAttribute("unique") == "true";
            NoDrop = element.GetAttribute("nodrop") == "true";
            Social = element.GetAttribute("social") == "true";
            IsDualWieldable = element.GetAttribute("dualwield") == "true";
            MultiMelee = ReadNumber(element, "multimelee");
            MultiRanged = ReadNumber(element, "multiranged");
            if (element.HasAttribute("weapontype"))
                WeaponType = (WeaponType)Enum.Parse(typeof(WeaponType), element.GetAttribute("weapontype"));
            Requirements = OptimizedRequirement.ReadAll(element);
            OnWear = new OptimizedEvent(element["onwear"]);
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public int Ql { get; private set; }
        public Slot Slot { get; private set; }
        public EquipmentPage EquipmentPage { get; private set; }
        public bool Unique { get; private set; }
        public bool NoDrop { get; private set; }
        public bool Social { get; private set; }
        public bool IsDualWieldable { get; private set; }
        public int MultiMelee { get; private set; }
        public int MultiRanged { get; private set; }
        public WeaponType WeaponType { get; private set; }

        /// <summary>
        /// The searched skill, set by the searcher.
        /// </summary>
        public string SortSkill { get; set; }

        public OptimizedEvent OnWear { get; private set; }

        /// <summary>
        /// What the character must meet to wear the item, joined left to right by ChildOp.
        /// </summary>
        public List<OptimizedRequirement> Requirements { get; private set; }

        /// <summary>
        /// For each skill that the Modify function names on its targets, the sum of its amounts.
        /// </summary>
        public Dictionary<string, int> GetSkillValues()
        {
            return SumSkillValues(false);
        }

        /// <summary>
        /// As GetSkillValues, but an amount counts only where its skill has no requirements, so a
        /// bonus under a condition gives 0.
        /// </summary>
        public Dictionary<string, int> GetAbsoluteSkillValues()
        {
            return SumSkillValues(true);
        }

        public static bool operator >(OptimizedItem left, OptimizedItem right)
        {
            return left.GetSkillValues()[left.SortSkill] > right.GetSkillValues()[right.SortSkill];
        }

        public static bool operator <(OptimizedItem left, OptimizedItem right)
        {
            return left.GetSkillValues()[left.SortSkill] < right.GetSkillValues()[right.SortSkill];
        }

        Dictionary<string, int> SumSkillValues(bool absolute)
        {
            Dictionary<string, int> values = new Dictionary<string, int>();
            if (!OnWear.Functions.Contains(FunctionType.Modify))
                return values;

            // Arguments come in pairs: the skill name, then the amount.
            foreach (OptimizedTarget target in OnWear.Functions[FunctionType.Modify].Targets)
                for (int i = 0; i < target.Arguments.Count; i += 2)
                {
                    OptimizedArgument skill = target.Arguments[i];
                    int amount = 0;
                    if (!absolute || skill.Requirements.Count == 0)
                        amount = int.Parse(target.Arguments[i + 1].Value);
                    if (values.ContainsKey(skill.Value))
                        values[skill.Value] += amount;
                    else
                        values.Add(skill.Value, amount);
                }
            return values;
        }

        static int ReadNumber(XmlElement element, string name)
        {
            if (element.HasAttribute(name))
                return int.Parse(element.GetAttribute(name));
            return 0;
        }
    }
}
