/*
 * OnlineProvider that passes each read, count, save and clear to the PismireDataProvider instance
 * fetched on every call, with no caching or checks of its own. Clear passes this provider's
 * TimeOut value to OnlineClear.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Provider;
using Pismire.Components;
using Pismire.Querys;

namespace Pismire.Providers
{
    public class PismireDbOnline : OnlineProvider
    {
        /// <summary>
        /// Field names come from the data provider; this property is not an override.
        /// </summary>
        public Online.DbFieldName DbFieldName
        {
            get { return PismireDataProvider.Instance().OnlineDbFieldNames; }
        }

        public override Online GetOnline(int onlineID)
        {
            return PismireDataProvider.Instance().GetOnline(onlineID);
        }

        public override Online GetOnline(string sessionID)
        {
            return PismireDataProvider.Instance().GetOnline(sessionID);
        }

        public override Online GetOnlineByMemberID(int memberID)
        {
            return PismireDataProvider.Instance().GetOnlineByMemberID(memberID);
        }

        public override Int32 RecordCount(OnileQuery query)
        {            
            return PismireDataProvider.Instance().OnlineRecordCount(query);
        }

        public override List<Online> GetOnlines(OnileQuery query, out int recordCount)
        {
            return PismireDataProvider.Instance().GetOnlines(query, out recordCount);
        }

        /// <summary>
        /// Returns whatever the data provider's SetOnline returns; Onlines ignores this value and
        /// keeps using its own object.
        /// </summary>
        public override Online SetOnline(Online online)
        {
            return PismireDataProvider.Instance().SetOnline(online);
        }

        public override void Clear()
        {
            PismireDataProvider.Instance().OnlineClear(TimeOut);
        }
    }
}
