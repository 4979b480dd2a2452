/*
 * Once Init subscribes aa to UrlRewriteConfigLoaded, this module edits the cached URL rewrite
 * rules in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using HeyCacher;
using Pismire.Events;
using Pismire.Components;

namespace Pismire
{
	public class testModule:IPismireModule
	{
		public void Init(Pismire.Components.PismireApplication app, NameValueCollection parameters)
		{
			app.UrlRewriteConfigLoaded += new Pismire.Events.UrlRewriteConfigHandler(aa);

		}

		public void aa(object sender, UrlRewriteConfigEventArgs e)
		{
			object cacherObject = Caches.Get(e.CacheKey, e.CacheTack);


			if (cacherObject != null)
			{
				List<Pismire.Utils.UrlRewriter.Rules> RuleList = (cacherObject as List<Pismire.Utils.UrlRewriter.Rules>);

				if (RuleList != null && RuleList.Count > 0)
				{
					// Only the first rule changes: each escaped asterisk in its LookFor becomes a
					// capture group, and later readers of the cached list see the change.
					RuleList[0].LookFor = RuleList[0].LookFor.Replace("\\*", "(.[^/^\\\\]{0,32})");
				}
			}
		}
	}
}
