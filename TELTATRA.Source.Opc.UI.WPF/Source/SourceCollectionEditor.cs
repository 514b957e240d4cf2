/*
 * Source collection editor that uses a combo-box selector, a source deletion prompt and licensing
 * through LicenseInfo.Singleton. The item limit is the license's ServerLimit, raised by one when a
 * count query against SourceViewCollection returns zero records or fails. The query runs
 * synchronously inside the limit getter.
 */
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Commands;
using TELTATRA.PresentationCore.Controls;
using TELTATRA.PresentationCore.Licensing;
using TELTATRA.Source.Opc.Business;
using TELTATRA.Source.Opc.Business.Licensing;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.UI.WPF.Resources;

namespace TELTATRA.Source.Opc.UI.WPF.Source
{
    public class SourceCollectionEditor : TopLicensedCollectionEditor<SourceEditVm, SourceEdit, SourceEditCollection,LicenseView>
    {
        override protected LicenseInfoBase<LicenseView> LicenseInfoProvider => LicenseInfo.Singleton;

        /// <summary>
        /// Example: with ServerLimit 5, a count of 0 (or a failed query) gives 6, and any nonzero
        /// count gives 5.
        /// </summary>
        override protected uint CollectionLimit
        {
            get
            {
                if(GetOpcDaLinkCount() == 0)
                {
                    return LicenseInfo.Singleton.License.ServerLimit + 1;
                }
                return LicenseInfo.Singleton.License.ServerLimit;
            }
        }

        override protected string CollectionType => nameof(SourceEditCollection);
        override protected string DalFactoryType => ModuleInfo.DalFactoryType;
        override protected bool VerifySourceInfo => true;

        override protected string SystemName => ModuleInfo.System;

        public SourceCollectionEditor() : base(new SourceCollectionSelector())
        {
            AddButton.Content = OpcStringResources.Label_AddNew;
            InitializeLicensing();
        }
 
        override protected DeletePrompt GetDeletePrompt() => new (true, OpcStringResources.Message_ConfirmDeletionSource);
        private int GetOpcDaLinkCount()
        {
            // Task.Run moves the async query onto the thread pool, and the getter then blocks
            // until it finishes, because CollectionLimit cannot await.
            var resultTask = Task.Run(() => GetCount()).GetAwaiter().GetResult();
            // A failed query counts as zero, which takes the raised limit.
            if (!resultTask.Succeeded) return 0;
            return resultTask.Result.TotalRecordCount;
        }

        private Task<TELTATRA.BusinessCore.MessageData.GenericResult<GetBusinessObjectTotalCountCommand>> GetCount()
        {
            var resultTask = GetBusinessObjectTotalCountCommand.ExecuteAsync(nameof(Business.Sources.SourceViewCollection), DalFactoryType, false, SystemName);
            return resultTask;
        }
    }
}
