/*
 * Holds four shared HeyCacher CacheTack instances behind static properties. The static constructor
 * builds all four before first use, and each gets identical arguments: null first, then
 * one-element string arrays holding the ToString() of CacheAvailableIn.RealStore and of
 * CachePolicyName.Memory. Only Index has a setter, so it is the one instance callers can swap at
 * run time.
 */
using System;

using HeyCacher.Components;

namespace Pismire.Components
{
	public class CacheTack
	{
		private static HeyCacher.Components.CacheTack m_Inporc;
		private static HeyCacher.Components.CacheTack m_Normal;

        private static HeyCacher.Components.CacheTack m_OnlyMemory;

		private static HeyCacher.Components.CacheTack m_Index;
        
		static CacheTack()
		{
			m_Inporc = new HeyCacher.Components.CacheTack(null, new string[] { CacheAvailableIn.RealStore.ToString() }, new string[] { CachePolicyName.Memory.ToString() });

			m_Normal = new HeyCacher.Components.CacheTack(null, new string[] { CacheAvailableIn.RealStore.ToString() }, new string[] { CachePolicyName.Memory.ToString() });

			m_Index = new HeyCacher.Components.CacheTack(null, new string[] { CacheAvailableIn.RealStore.ToString() }, new string[] { CachePolicyName.Memory.ToString() });

            m_OnlyMemory = new HeyCacher.Components.CacheTack(null, new string[] { CacheAvailableIn.RealStore.ToString() }, new string[] { CachePolicyName.Memory.ToString() });
		}

		public static HeyCacher.Components.CacheTack Inporc
		{
			get { return m_Inporc; }
		}

		public static HeyCacher.Components.CacheTack Normal
		{
			get { return m_Normal; }
		}

        public static HeyCacher.Components.CacheTack OnlyMemory
        {
            get { return m_OnlyMemory; }
        }

		public static HeyCacher.Components.CacheTack Index
		{
			get { return m_Index; }
			// Replacing Index is seen by every later reader in the AppDomain, because the field is
			// static and shared.
			set { m_Index = value; }
		}
	}
}
