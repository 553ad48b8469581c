/*
 * Two option values, List and Selection; no behaviour defined here.
 */
namespace Controls2
{
    public enum OptionFlag
    {
        List,
        Selection
    }
}
