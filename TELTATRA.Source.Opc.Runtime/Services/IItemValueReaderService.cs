/*
 * WCF contract whose single operation reads an item value using connection and read-argument DTOs.
 */
using System.ServiceModel;
using TELTATRA.Source.Opc.Business.DTOs;

namespace TELTATRA.Source.Opc.Runtime.Services
{
    [ServiceContract]
    public interface IItemValueReaderService
    {
        [OperationContract]
        ReadItemValueResult ReadValue(ConnectionDto connectionDto, ReadItemValueArgsDto readItemValueArgsDto);
    }
}
