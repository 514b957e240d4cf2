/*
 * Outcome of a check: the bool constructor sets Result and leaves Error null, and the string
 * constructor sets Error and leaves Result false.
 */
namespace TELTATRA.Patcher.Helpers
{
    public class GenericResult
    {
        public GenericResult(bool result)
        {
            Result = result;
        }

        public GenericResult(string error)
        {
            Error = error;
        }

        public bool Result { get; }

        public string Error { get; }
    }
}
