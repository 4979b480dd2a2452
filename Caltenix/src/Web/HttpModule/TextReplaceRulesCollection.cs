/*
 * Typed list of TextReplaceRules over CollectionBase; XmlSerializer fills it through Add and reads
 * it back through the indexer.
 */
using System;

namespace Caltenix.Web.HttpModule
{
    [Serializable()]
    public class TextReplaceRulesCollection : System.Collections.CollectionBase
    {
        public TextReplaceRules this[int index]
        {
            get
            {
                return (TextReplaceRules)InnerList[index];
            }
            set
            {
                InnerList[index] = value;
            }
        }

        public virtual void Add(TextReplaceRules r)
        {
            InnerList.Add(r);
        }
    }
}
