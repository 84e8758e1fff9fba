// Stand-in for the maker's Ans.Interop.Graphics.ScopingRefData: a reference to a scoped entity and its body.
namespace Ans.Interop.Graphics
{
    public struct ScopingRefData
    {
        public int _Type;
        public int _ReferenceId;
        public int _BodyId;
        public int _ExpansionId;
    }
}
