// Stand-in for the C++/CLI marshalling context: native UTF-16 copies of strings, valid until the
// context is disposed.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public sealed unsafe class marshal_context : IDisposable
{
    private readonly List<IntPtr> m_strings = new List<IntPtr>();

    public char* MarshalAsCharPointer(string text)
    {
        IntPtr copy = Marshal.StringToHGlobalUni(text);
        m_strings.Add(copy);
        return (char*)copy;
    }

    public void Dispose()
    {
        foreach (IntPtr copy in m_strings)
            Marshal.FreeHGlobal(copy);
        m_strings.Clear();
    }
}
