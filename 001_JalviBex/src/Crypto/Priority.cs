/*
 * Four priority levels with ordinals Low 0, Minimal 1, High 2, Maximum 3.
 */
namespace Crypto
{
    public enum Priority
    {
        Low,
        Minimal,
        High,
        Maximum
    }
}
