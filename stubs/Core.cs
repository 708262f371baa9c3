// Stand-in for Microsoft.Office.Core (office.dll): Office does not run here, so only the
// enumerations that src/ uses are defined.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoFalse = 0,
        msoTrue = -1
    }

    public enum MsoShapeType
    {
        msoMedia = 16
    }
}
