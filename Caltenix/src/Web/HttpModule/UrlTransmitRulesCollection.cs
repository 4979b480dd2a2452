/*
 * Typed list of UrlTransmitRules over CollectionBase; XmlSerializer fills it through Add, and
 * UrlTransmit enumerates it in insertion order.
 */
using System;

namespace Caltenix.Web.HttpModule
{
    [Serializable()]
    public class UrlTransmitRulesCollection : System.Collections.CollectionBase
    {
        public UrlTransmitRules this[int index]
        {
            get
            {
                return (UrlTransmitRules)InnerList[index];
            }
            set
            {
                InnerList[index] = value;
            }
        }


        public virtual void Add(UrlTransmitRules r)
        {
            InnerList.Add(r);
        }
    }
}
