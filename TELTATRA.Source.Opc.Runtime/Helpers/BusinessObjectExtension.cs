using TELTATRA.BusinessCore.Interfaces;

namespace TELTATRA.Source.Opc.Runtime.Helpers
{
    public static class BusinessObjectExtension
    {
        public static bool IsBusinessObjectValid(this IWin911BusinessObject businessObject)
        {
            // A null object counts as invalid, so callers need no separate null check.
            return businessObject != null && businessObject.IsValid && !businessObject.IsEmpty;
        }
    }
}
