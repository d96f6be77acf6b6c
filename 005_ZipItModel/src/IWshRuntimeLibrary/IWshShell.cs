using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    // Declarations of the base interfaces of IWshShell3, which redeclares their members itself.
    [ComImport]
    [TypeIdentifier]
    [Guid("F935DC21-1CF0-11D0-ADB9-00C04FD58A0B")]
    public interface IWshShell
    {
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("24BE5A30-EDFE-11D2-B933-00104B365C9F")]
    public interface IWshShell2
    {
    }
}
