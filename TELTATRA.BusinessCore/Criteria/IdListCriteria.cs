using System;
using System.Collections.Generic;

namespace TELTATRA.BusinessCore.Criteria
{
    /// <summary>
    /// Fetches the objects with these ids.
    /// </summary>
    [Serializable]
    public class IdListCriteria
    {
        public IdListCriteria(IEnumerable<Guid> ids)
        {
            Ids = new List<Guid>(ids);
        }

        public List<Guid> Ids { get; }
    }
}
