using System;

namespace TELTATRA.BusinessCore.Criteria
{
    /// <summary>
    /// Fetches the children of this parent.
    /// </summary>
    [Serializable]
    public class ParentCriteria
    {
        public ParentCriteria(Guid parentId)
        {
            ParentId = parentId;
        }

        public Guid ParentId { get; }
    }
}
