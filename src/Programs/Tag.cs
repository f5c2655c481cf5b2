/*
 * Holds one tag's identifier and its display text per language, and orders tags by their default
 * display text, which is the order TagList sorts them into.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;

namespace belvezo.Programs
{
    public class Tag : IComparable<Tag>
    {
        string _name = "";

        public Tag(string name)
        {
            _name = name;
        }

        public string Name { get { return _name; } }

        Dictionary<string, string> _values = new Dictionary<string, string>();

        public Dictionary<string, string> Values { get { return _values; } }

        public string DefaultValue { get { return ProgramPackage.GetDefaultEntry(_values, _name); } }

        public override string ToString()
        {
            return DefaultValue;
        }


        public int CompareTo(Tag right)
        {
            return this.DefaultValue.CompareTo(right.DefaultValue);
        }
    }
}
