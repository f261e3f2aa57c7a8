// Stand-in for stdole's IPictureDisp (stdole.dll): the picture type that command-bar buttons take.
// WinForms' AxHost.GetIPictureDispFromPicture makes one from an Image. This is not stdole; see the README.
using System.Runtime.InteropServices;

namespace stdole
{
    [ComImport, Guid("7BF80981-BF32-101A-8BBB-00AA00300CAB"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPictureDisp
    {
    }
}
