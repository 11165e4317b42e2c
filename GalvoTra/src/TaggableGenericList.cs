using System;
using System.Linq;

namespace GalvoTra
{
    public abstract class TaggableGenericList<T> : GenericList<T>
    {
        /// <summary>
        /// Looks the tag up starting from this list, with topLevelContainer as the root to search
        /// down from.
        /// </summary>
        public string GetTagValue<TR>(string tagName, TaggableGenericList<TR> topLevelContainer)
        {
            return GetTagValueFromList(topLevelContainer,tagName);
        }
        /// <summary>
        /// A tag on this list wins; otherwise the value from the nearest ancestor on the path that
        /// carries the tag is passed down and returned. Returns null when this list is not found
        /// under the top level.
        /// </summary>
        private string GetTagValueFromList<TR>(TaggableGenericList<TR> topLevelGenericList, string tagName, string currentValue = null)
        {
            //Check self for value tag
            Tag containerTag =
                this.FirstOrDefault(p =>p is Tag && String.Equals((p as Tag).name,tagName,System.StringComparison.CurrentCultureIgnoreCase)) as Tag;
            if (containerTag != null)
            {
                return containerTag.value;
            }

            //Check parent for value tag. This means last matched tag in the path will be top most and will have precedence
            containerTag =
                topLevelGenericList.FirstOrDefault(p => p is Tag && String.Equals((p as Tag).name, tagName, System.StringComparison.CurrentCultureIgnoreCase)) as Tag;
            if (containerTag != null)
            {
                currentValue = containerTag.value;
            }
      
            //Check if top level. Do not check the rest of child for tags
            if (topLevelGenericList.FirstOrDefault(p => p.Equals(this)) != null)
            {
                return currentValue;
            }

            //check child for value tag
            foreach (TR element in topLevelGenericList)
            {
                // Only nested taggable lists are descended into; tags and other leaves are
                // skipped.
                if (element is TaggableGenericList<BankElement> || element is TaggableGenericList<WaveElement> || element is TaggableGenericList<PackElement>)
                {
                    // The dynamic call picks the generic type argument of the child list at run
                    // time, which the static type TR cannot supply.
                    dynamic returnedValue = GetTagValueFromList((dynamic)element, tagName, currentValue);
                    if (returnedValue != null)
                    {
                        return returnedValue;
                    }
                }
            }
            return null;

        }
    }
}
