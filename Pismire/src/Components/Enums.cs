/*
 * Defines the enumerations shared across the components: cache placement and policy, provider
 * actions and object states, identity loading, log levels, post targets, query comparisons, sort
 * keys and member profile values. Types marked [Flags] give their members distinct bits, some with
 * an added zero member, so values can be combined with bitwise OR. The other types are plain
 * single choices.
 */
using System;

namespace Pismire.Components
{
    public enum CacheAvailableIn
    {
        LocalHost = 0,
        RealStore = 1,
    }

    public enum CachePolicyName
    {
        InProc = 0,
        Memory = 1,
        MemoryWithBackingStores = 2,
        File = 3,
    }

    public enum DataProviderAction
    {
        Create = 0,
        Update = 1,
        Delete = 2,
        NotSet = 3,
    }

    [Serializable]
    public enum IdentityLoadMode
    {
        Cookie = 0,
        Session = 1,
        Url = 2,
    }

    public enum IndexCache
    {
        Disable = 0,
        Low = 1,
        Normal = 2,
        High = 3,
    }

    public enum LogType
    {
        Debug = 0,
        Error = 1,
        Info = 2,
        Warn = 3,
    }

    /// <summary>
    /// Numbering starts at 1, so default(MemberAddCheckType), which is 0, matches no named member.
    /// Full is 3, which equals OnlyPassport (1) OR OnlyLocal (2), although the type has no [Flags].
    /// </summary>
    public enum MemberAddCheckType
    {
        OnlyPassport = 1,
        OnlyLocal = 2,
        Full = 3,
    }

    public enum ObjectCache
    {
        Disable = 0,
        Low = 1,
        Normal = 2,
        High = 3,
        Full = 4,
    }

    public enum ObjectState
    {
        Create = 0,
        Update = 1,
        Delete = 2,
        None = 3,
        Runtime = 4,
    }

    public enum PostTarget
    {
        Unknown = 0,
        Web = 1,
        Syndication = 2,
        Offline = 3,
        Other = 4,
        Print = 5,
        Nntp = 6,
        Email = 7,
        MailGateway = 8,
        WebQuote = 9,
    }

    /// <summary>
    /// Any is -1, so it stays apart from False (0) and True (1).
    /// </summary>
    public enum QueryBoolComparison
    {
        Any = -1,
        False = 0,
        True = 1,
    }

    /// <summary>
    /// Members combine: LessThan | EqualTo is 3. Any is 0, the value with no bit set.
    /// </summary>
    [Flags]
    public enum QueryComparison
    {
        Any = 0,
        LessThan = 1,
        EqualTo = 2,
        GreatherThan = 4,
    }

    public enum Sex
    {
        UnKnow = 0,
        Man = 1,
        Female = 2,
        Secrets = 3,
    }

    [Flags]
    public enum SortGroupBy
    {
        GroupOrder = 1,
        AddTime = 2,
        UpdateTime = 4,
    }

    [Flags]
    public enum SortMemberBy
    {
        AddTime = 1,
        UpdateTime = 2,
    }

    [Flags]
    public enum SortOnlineBy
    {
        SignTime = 1,
        LastActivityTime = 2,
    }

    public enum SortOrder
    {
        Ascending = 0,
        Descending = 1,
    }

    [Flags]
    public enum SortPermissionBy
    {
        CheckPosition = 1,
        AddTime = 2,
        UpdateTime = 4,
    }

    [Flags]
    public enum SortRolesBy
    {
        AddTime = 1,
        UpdateTime = 2,
    }

    /// <summary>
    /// Sort keys combine: JoinedDate | Username is 5, and all four together are 15.
    /// </summary>
    [Flags]
    public enum SortUsersBy
    {
        JoinedDate = 1,
        LastActiveDate = 2,
        Username = 4,
        Email = 8,
    }

    /// <summary>
    /// Empty is the zero value, so default(TagConfig) means that no bit is set.
    /// </summary>
    [Flags]
    public enum TagConfig
    {
        Empty = 0,
        disabled = 1,
    }

    public enum Wedlock
    {
        UnKnow = 0,
        Unmarried = 1,
        Married = 2,
        Divorced = 3,
        Widowed = 4,
        Secrets = 5,
    }
}
