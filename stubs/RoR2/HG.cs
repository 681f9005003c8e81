// Stand-in for the game's HG helpers (not the game's code): the searchable-attribute opt-in that lets the game find the mod's commands and achievements.
using System;

namespace HG.Reflection
{
    public class SearchableAttribute : Attribute
    {
        [AttributeUsage(AttributeTargets.Assembly)]
        public class OptInAttribute : Attribute { }
    }
}
