using TELTATRA.BusinessCore.DataAccess;
using TELTATRA.DataCore.EF;
using TELTATRA.Source.Opc.DataAccess.EF.Entities;

namespace TELTATRA.Source.Opc.DataAccess.EF
{
  /// <summary>
  /// Class that provides data layer related functionality for the current module.
  /// </summary>
  public class DataLayerProxy : IDataLayerProxy
  {
    #region Clear

    /// <summary>
    /// Marks the data for purging and tries to do the purge operation.
    /// </summary>
    /// <returns>A value indicating whether the purging procedure finished successfully or not.</returns>
    public bool SoftClear()
    {
      if (!DataLayer<OpcModel>.MarkForPurge())
      {
        // A failed mark is rolled back straight away, so no partial purge mark is left behind for
        // a later Clear to act on.
        UndoClear();
        return false;
      }

      return true;
    }

    /// <summary>
    /// Undoes any <see cref="SoftClear">pending data clearing</see>.
    /// </summary>
    public void UndoClear()
    {
      // This may be called when nothing is marked, as SoftClear does after a failed mark.
      DataLayer<OpcModel>.UndoMarkForPurge();
    }

    /// <summary>
    /// Removes any data related to the current module.
    /// </summary>
    /// <returns>A value indicating whether the purging procedure finished successfully or not.</returns>
    public bool Clear()
    {
      // Unlike SoftClear, nothing is rolled back here when the purge fails.
      return DataLayer<OpcModel>.Purge();
    }

    #endregion Clear
  }
}
