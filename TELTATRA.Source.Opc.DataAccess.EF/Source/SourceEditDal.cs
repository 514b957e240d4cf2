/*
 * Runs licence checks from CardinalityHelper before source records are inserted or updated through
 * the EF base class. Insert passes the current SourceEntity record count to its check, while
 * update calls its check with no arguments. If either check fails, the exception from
 * ObjectCountLicenseException("nodes") is thrown and the base write is never reached.
 */
using System.Data.Entity.Core;
using TELTATRA.Source.Opc.Business.Licensing;
using TELTATRA.BusinessCore.Extensions;

namespace TELTATRA.Source.Opc.DataAccess.EF.Source
{
  using Business.Sources;
  using DataCore.EF;
  using Entities;
  
  /// <summary>
  /// The EF data access layer for the <see cref="SourceEdit">source object</see>.
  /// </summary>
  public class SourceEditDal : EditDalBase<SourceEdit, SourceEntity, OpcModel>
  {
    #region Insert
    
     public override void Insert(SourceEdit obj)
      {
        // The check runs before base.Insert, so the count it uses does not include the object
        // being added.
        if (!IsInsertAllowed())
        {
          throw ObjectCountLicenseException("nodes");
        }
          
        base.Insert(obj);
       }

    #endregion

    #region Update
    
     public override void Update(SourceEdit obj)
      {
        if (!IsUpdateAllowed())
        {
          throw ObjectCountLicenseException("nodes");
        }
          
        base.Update(obj);
       }

    #endregion
    
    #region properties

    /// <summary>
    /// Each read queries the record count again; nothing is cached.
    /// </summary>
    public static int SourceEntityCount => DataLayer<OpcModel>.RecordCount<SourceEntity>();

    #endregion properties

    #region Helper Methods
    
    private bool IsInsertAllowed()
    {
      return CardinalityHelper.IsInsertAllowed(DataLayer<OpcModel>.RecordCount<SourceEntity>()).RunSync();      
    }
    
    private bool IsUpdateAllowed()
    {
      return CardinalityHelper.IsUpdateAllowed().RunSync();      
    }

    #endregion Helper Methods
  }
}
