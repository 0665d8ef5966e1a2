using System;

namespace FTM17DLL
{
    /// <summary>
    /// What the host program calls on GenapixClass.
    /// </summary>
    public interface IGenapix
    {
        int genapix(int func, ref char[] buf, int buflen);

        Boolean loadFTMdlls();
    }
}
