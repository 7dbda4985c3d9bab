/*
 * Builds the tree an item's event element holds: functions, each with targets, each with
 * arguments, each argument with optional requirements, all read from child elements in document
 * order. Function and target types are parsed by name with Enum.Parse, which throws on unknown
 * text. The two keyed collections index them by that type, so a second function of one type in an
 * event, or a second target of one type in a function, makes Add throw ArgumentException.
 * OptimizedItem reads the Modify function through this index to sum skill values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;

namespace AOUtils.Libraries
{
    /// <summary>
    /// The functions that an item runs on an event, such as its wear effects.
    /// </summary>
    public class OptimizedEvent
    {
        public OptimizedEvent(XmlElement element)
        {
            Functions = new OptimizedFunctionCollection();
            // SelectNodes with a bare name finds direct children only, so functions nested deeper
            // are not read.
            foreach (XmlElement function in element.SelectNodes("function"))
                Functions.Add(new OptimizedFunction(function));
        }

        public OptimizedFunctionCollection Functions { get; private set; }
    }

    public class OptimizedFunction
    {
        public OptimizedFunction(XmlElement element)
        {
            Type = (FunctionType)Enum.Parse(typeof(FunctionType), element.GetAttribute("type"));
            Targets = new OptimizedTargetCollection();
            foreach (XmlElement target in element.SelectNodes("target"))
                Targets.Add(new OptimizedTarget(target));
        }

        public FunctionType Type { get; private set; }
        public OptimizedTargetCollection Targets { get; private set; }
    }

    public class OptimizedTarget
    {
        public OptimizedTarget(XmlElement element)
        {
            Type = (TargetType)Enum.Parse(typeof(TargetType), element.GetAttribute("type"));
            Arguments = new List<OptimizedArgument>();
            foreach (XmlElement argument in element.SelectNodes("argument"))
                Arguments.Add(new OptimizedArgument(argument));
        }

        public TargetType Type { get; private set; }
        public List<OptimizedArgument> Arguments { get; private set; }
    }

    public class OptimizedArgument
    {
        public OptimizedArgument(XmlElement element)
        {
            // An argument holds either a skill name or an amount, and OptimizedItem tells them
            // apart only by position in the list.
            Value = element.GetAttribute("value");
            Requirements = OptimizedRequirement.ReadAll(element);
        }

        public string Value { get; private set; }

        /// <summary>
        /// The conditions under which the argument applies.
        /// </summary>
        public List<OptimizedRequirement> Requirements { get; private set; }
    }

    public class OptimizedRequirement
    {
        public OptimizedRequirement(XmlElement element)
        {
            Statistic = element.GetAttribute("statistic");
            Operator = (Operator)Enum.Parse(typeof(Operator), element.GetAttribute("operator"));
            Value = element.GetAttribute("value");
            // Without the attribute ChildOp keeps its default, And.
            if (element.HasAttribute("childop"))
                ChildOp = (ChildOperator)Enum.Parse(typeof(ChildOperator), element.GetAttribute("childop"));
        }

        public string Statistic { get; private set; }
        public Operator Operator { get; private set; }
        public string Value { get; private set; }

        /// <summary>
        /// How this requirement joins the next one.
        /// </summary>
        public ChildOperator ChildOp { get; private set; }

        /// <summary>
        /// Reads the requirement children of any element; an item and an argument both use it, and
        /// an element without any gives an empty list.
        /// </summary>
        public static List<OptimizedRequirement> ReadAll(XmlElement parent)
        {
            List<OptimizedRequirement> requirements = new List<OptimizedRequirement>();
            foreach (XmlElement requirement in parent.SelectNodes("requirement"))
                requirements.Add(new OptimizedRequirement(requirement));
            return requirements;
        }
    }

    public class OptimizedFunctionCollection : KeyedCollection<FunctionType, OptimizedFunction>
    {
        protected override FunctionType GetKeyForItem(OptimizedFunction item)
        {
            // The type is the key, so the collection's indexer and Contains look functions up by
            // FunctionType.
            return item.Type;
        }
    }

    public class OptimizedTargetCollection : KeyedCollection<TargetType, OptimizedTarget>
    {
        protected override TargetType GetKeyForItem(OptimizedTarget item)
        {
            return item.Type;
        }
    }
}
