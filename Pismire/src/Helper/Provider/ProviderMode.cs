/*
 * Two-way choice between Single and All, marked [Serializable].
 */
using System;

namespace Pismire.Helper.Provider
{
    [Serializable]
    public enum ProviderMode
    {
        Single = 0,
        All = 1,
    }
}
