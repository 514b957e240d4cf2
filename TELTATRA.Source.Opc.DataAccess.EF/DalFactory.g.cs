namespace TELTATRA.Source.Opc.DataAccess.EF
{
  /// <summary>
  /// The DAL factory that acts as the point of creation for DALs.
  /// </summary>
  public class DalFactory : TELTATRA.BusinessCore.DataAccess.DalFactoryBase<DalFactory> { }
}
