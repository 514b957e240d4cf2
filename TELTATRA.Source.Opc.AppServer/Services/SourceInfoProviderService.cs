/*
 * Counts the source views fetched by SourceViewCollection.FetchAllAsync and returns that number,
 * wrapped in a result built from the fetch result.
 */
using System;
using System.Threading.Tasks;

namespace TELTATRA.Source.Opc.AppServer.Services
{
    using TELTATRA.BusinessCore.Helpers;
    using TELTATRA.Source.Opc.Business.Sources;

    public class SourceInfoProviderService : BusinessCore.Interfaces.ISourceInfoProvider
    {
        public async Task<BusinessCore.MessageData.GenericResult<int>> GetSourceInfo()
        {
            var result = await SourceViewCollection.FetchAllAsync();
            var tagNumber = 0;

            if (result.Succeeded)
            {
                // The tag number is the size of the fetched collection; for example, 12 fetched
                // views give a result of 12.
                tagNumber = result.Result.Count;
            }

            // A failed fetch always reports 0.
            return new BusinessCore.MessageData.GenericResult<int>(result) { Result = result.Succeeded ? tagNumber : 0 };
        }
    }
}
