/*
 * Loads or creates the common certificate edit object for this view model. RefreshVM(Guid)
 * searches the collection for the id and hands a match to the item overload; otherwise it creates
 * a new object with an empty id, saves it first if it is valid, and hands that over. Failed search
 * or create results are returned unchanged, and exceptions are logged and wrapped in a
 * GenericResult.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.Extensions;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.PresentationCore;

namespace TELTATRA.Source.Opc.UI.WPF.Source
{
    public class CommonCertificateEditVM : Win911InstanceViewModelBase<CommonCertificateEditVM, CommonCertificateEdit>
    {
        public override async Task<GenericResult> RefreshVM()
        {
            // The parameterless refresh passes Guid.Empty, so it loads an object stored under the
            // empty id or else creates one.
            return await RefreshVM(Guid.Empty);
        }
        public override async Task<GenericResult> RefreshVM(Guid id)
        {
            try
            {
                var fetchResult = await CommonCertificateEditCollection.SearchAsync(new[] { id });
                if (!fetchResult.Succeeded)
                {
                    return fetchResult;
                }

                var item = fetchResult.Result?.FirstOrDefault(i => i.Id == id);
                if (item != null)
                {
                    return await RefreshVM(item);
                }

                var createResult = await CommonCertificateEdit.CreateAsync(Guid.Empty);
                if (!createResult.Succeeded)
                {
                    return createResult;
                }

                // An invalid new object is still shown, but it is left unsaved.
                if (createResult.Result.IsValid)
                {
                    var data = await createResult.Result.SaveAsync();
                    return await RefreshVM(data);
                }

                return await RefreshVM(createResult.Result);
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, 0, $"Error creating Common Certificate Edit Object {ex}");
                return new GenericResult(ex);
            }
        }

        protected override void OnRefreshed()
        {
            // With no model, the base refresh handling is skipped.
            if (Model == null) return;
            base.OnRefreshed();
        }
    }
}
