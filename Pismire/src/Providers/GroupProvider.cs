/*
 * Abstract contract that the configured group provider implements and Groups calls. Update accepts
 * optional field names, and Groups calls it with none.
 */
using System.Collections.Generic;
using System.Configuration.Provider;

using Pismire.Components;
using Pismire.Querys;

namespace Pismire.Providers
{
    public abstract class GroupProvider : ProviderBase
    {
        public abstract Group.DbFieldName DbFieldName { get; }
        public abstract Group GetGroup(int GroupID);

        public abstract List<Group> GetGroups(GroupQuery query, out int recordCount);

        public abstract Group Create(Group group);
        public abstract Group Update(Group group, params string[] updateFields);
        public abstract void Delete(Group group, Group memberMoveToGroup);
    }
}
