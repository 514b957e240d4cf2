/*
 * Reads one item's current value, and optionally the value of a substitution item, through a
 * client built per call from the connection settings, and packs the outcome into a serializable
 * result. ReadValue opens the client, does one or two reads, merges them in ComputeResult, and
 * stops the client before the using block disposes it. An exception while connecting or reading
 * becomes a failed result carrying the message and exception type instead of reaching the caller.
 */
using System;
using System.Runtime.Serialization;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.DTOs;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Runtime.OpcUaClient;

namespace TELTATRA.Source.Opc.Runtime.Services
{
    [DataContract]
    public class ReadItemValueResult
    {
        public ReadItemValueResult()
        {
            // ItemValue is never null after construction, so ComputeResult can set its fields
            // directly.
            ItemValue = new ReadItemValueDto();
        }

        [DataMember]
        public ReadItemValueDto ItemValue { get; set; }

        [DataMember]
        public bool Succeeded { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }

        [DataMember]
        public string ExceptionType { get; set; }
    }

    public class ItemValueReaderService : IItemValueReaderService
    {
        private IClientFactory _clientFactory;

        public IClientFactory ClientFactory
        {
            // Builds the default factory on the first read only; a factory assigned before the
            // first call replaces it for every later read.
            get => _clientFactory ?? (_clientFactory = new ClientFactory());
            set { _clientFactory = value; }
        }
        
        public ReadItemValueResult ReadValue(ConnectionDto connectionDto, ReadItemValueArgsDto readItemValueArgsDto)
        {
            ReadItemValueResult result = new ReadItemValueResult();
            try
            {
                using (IWin911OpcDaClient client = ClientFactory.GetWin911OpcClient(connectionDto))
                {
                    
                    GenericResult<ItemValueReadResult> mainItemResult = client.ReadValue(readItemValueArgsDto.ItemId, readItemValueArgsDto.BitPick, readItemValueArgsDto.BitIndex);
                    GenericResult<ItemValueReadResult> valueSubsResult = null;

                    // An empty or null substitution id means only the main item is read and
                    // valueSubsResult stays null, which ComputeResult uses to pick its single-read
                    // branch.
                    bool valueSubs = !string.IsNullOrEmpty(readItemValueArgsDto.ValueSubstitutionItemId);
                    if (valueSubs)
                    {
                        // The substitution item is read whole, with BitPickOption.Any and index 0,
                        // whatever bit settings the main item uses.
                        valueSubsResult = client.ReadValue(readItemValueArgsDto.ValueSubstitutionItemId, BitPickOption.Any, 0);
                    }

                    // Replaces the initial result; if anything throws before this line, the catch
                    // fills in that initial, empty result instead.
                    result = ComputeResult(mainItemResult, valueSubsResult);

                    // Runs only when both reads return normally; after an exception, only the
                    // dispose at the end of the using block runs.
                    client.Stop();
                }
            }
            catch (Exception e)
            {
                result.Succeeded = false;
                result.ErrorMessage = e.Message;
                result.ExceptionType = e.GetType().ToString();
            }

            return result;
        }

        /// <summary>
        /// Merges the two reads: with no substitution read only the main read counts, otherwise
        /// success needs both, and a failed read leaves its value as an empty string.
        /// </summary>
        private ReadItemValueResult ComputeResult(GenericResult<ItemValueReadResult> mainItemResult, GenericResult<ItemValueReadResult> valueSubsResult)
        {
            ReadItemValueResult result = new ReadItemValueResult();


            if (valueSubsResult == null)
            {
                result.Succeeded = mainItemResult.Succeeded;
                result.ItemValue.CurrentValue = mainItemResult.Succeeded ? mainItemResult.Result.Value : "";
                result.ErrorMessage = mainItemResult.Error;
                // ExceptionType is read from Result even though the read failed, so a failed read
                // must still carry a non-null Result here.
                result.ExceptionType = mainItemResult.Succeeded ? "" : mainItemResult.Result.ExceptionType;
            }
            else
            {
                result.Succeeded = mainItemResult.Succeeded && valueSubsResult.Succeeded;
                result.ItemValue.CurrentValue = mainItemResult.Succeeded ? mainItemResult.Result.Value : "";
                result.ItemValue.CurrentValueSubstitution = valueSubsResult.Succeeded ? valueSubsResult.Result.Value : "";
                if (!valueSubsResult.Succeeded)
                {
                    result.ErrorMessage = valueSubsResult.Error;
                    result.ExceptionType = valueSubsResult.Result.ExceptionType;
                }
                // Checked after the substitution error so that when both reads fail, the main
                // item's error and exception type overwrite the substitution's; for example, both
                // failing gives ErrorMessage equal to mainItemResult.Error.
                if (!mainItemResult.Succeeded)
                {
                    result.ErrorMessage = mainItemResult.Error;
                    result.ExceptionType = mainItemResult.Result.ExceptionType;
                }
            }

            return result;
        }
    }
}
