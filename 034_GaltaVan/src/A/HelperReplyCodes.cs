/*
 * Names the reply values 0 for failure and 1 for success; the class cannot be instantiated.
 */
namespace A
{
    internal sealed class HelperReplyCodes
    {
        private const short Failure = 0;
        private const short Success = 1;

        private HelperReplyCodes()
        {
        }
    }
}
