/*
 * Loads a native library from an absolute file path through a custom assembly load context,
 * exposing the protected unmanaged loader as a public method.
 */
using System;
using System.Runtime.Loader;

namespace AltaLia.EReceipt.WebApi.DllHelper;

public class CustomAssemblyLoadContext : AssemblyLoadContext
{
    public IntPtr LoadUnmanagedLibrary(string absolutePath)
    {
        return LoadUnmanagedDll(absolutePath);
    }
    protected override IntPtr LoadUnmanagedDll(String unmanagedDllName)
    {
        return LoadUnmanagedDllFromPath(unmanagedDllName);
    }
}
