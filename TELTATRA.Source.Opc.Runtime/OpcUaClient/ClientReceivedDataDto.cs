/*
 * Carries one value update from the server with its item id, timestamp, quality and the alarm ids
 * it concerns. The received value is kept separately, so Value can be replaced by a bit-pick
 * result and restored later with ResetValue.
 */
using System;
using System.Collections.Generic;

using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Runtime.Helpers;

namespace TELTATRA.Source.Opc.Runtime.OpcUaClient
{
    public class ClientReceivedDataDto
    {
        public string ItemId { get; set; }
        public object Value { get; private set; }
        public Type ValueType => Value?.GetType();
        public DateTime Timestamp { get; set; }
        public string Quality { get; set; }
        public bool IsGoodQuality { get; set; }
        public List<Guid> AlarmIds { get; set; }

        /// <summary>
        /// The value as received never changes after construction, so each bit pick starts from it
        /// rather than from an earlier pick.
        /// </summary>
        private readonly object _value;


        public ClientReceivedDataDto(object value)
        {
            _value = value;
            Value = _value;
        }

        public void ResetValue()
        {
            Value = _value;
        }

        /// <summary>
        /// On any exception the error is logged, Value goes back to the received value and a failed
        /// result carries the exception.
        /// </summary>
        public GenericResult SetBitPickValue(BitPickOption bitPickOption, int bitIndex)
        {
            try
            {
                Value = BitPickHelper.GetBitPickValue(_value, bitPickOption, bitIndex);
                return new GenericResult(true);
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
                ResetValue();
                return new GenericResult(exception);
            }
        }

        /// <summary>
        /// Compares item id, value, value type and both quality fields, ignoring Timestamp and
        /// AlarmIds. For each field, null on this side counts as equal only when the other side is
        /// null too.
        /// </summary>
        public override bool Equals(object otherObject)
        {
            var otherDto = otherObject as ClientReceivedDataDto;
            if (otherDto == null)
            {
                return false;
            }

            var isSameItemId = ItemId?.Equals(otherDto.ItemId) ?? (ItemId == otherDto.ItemId);
            var isSameValue = Value?.Equals(otherDto.Value) ?? (Value == otherDto.Value);
            var isSameQuality = Quality?.Equals(otherDto.Quality) ?? (Quality == otherDto.Quality);
            return isSameItemId && isSameValue && (ValueType == otherDto.ValueType) &&
                   isSameQuality && (IsGoodQuality == otherDto.IsGoodQuality);
        }

        /// <summary>
        /// A constant hash stays consistent with Equals whatever fields it compares.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
    }
}
