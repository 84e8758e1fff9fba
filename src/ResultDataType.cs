/*
 * Lists where result values sit; the tests show NoneOrUnknown is rejected.
 */
namespace Melmedex.Study.Core.Common.Post
{
    public enum ResultDataType
    {
        NoneOrUnknown,
        NodeScoped,
        ElementScoped,
        AtIntegrationPoints
    }
}
