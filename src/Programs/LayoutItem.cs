/*
 * Provides layout pieces whose ToString supplies their display text: a fixed string, a value the
 * package's rating looks up by key, or whatever a delegate returns.
 */
using System;

namespace belvezo.Programs
{
    public abstract class LayoutItem
    {
        protected LayoutItem()
        {
        }
    }



    public class StaticTextItem : LayoutItem
    {
        String _str = "";
        public StaticTextItem(String str)
        {
            _str = str;
        }

        public override string ToString()
        {
            return _str;
        }
    }

    public class DynamicTextItem : LayoutItem
    {
        ProgramPackage programPackage;
        String _key = "";
        public DynamicTextItem(ProgramPackage package, String key)
        {
            _key = key;
            programPackage = package;
        }

        public override string ToString()
        {
            // With no package the item renders as an empty string.
            if (programPackage != null)
                return programPackage.ProgramRating.GetDefaultString(_key);
            return "";
        }
    }

    public class DynamicItem : LayoutItem
    {
        ToStringDelegate _toString;
        public DynamicItem(ToStringDelegate tos)
        {
            _toString = tos;
        }

        public override string ToString()
        {
            // A missing delegate shows the marker {?}, so the gap stays visible in the layout.
            if (_toString != null)
                return _toString();
            return "{?}";
        }
    }
}
