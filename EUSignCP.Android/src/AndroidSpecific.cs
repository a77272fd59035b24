/*
 * Forwards native library loading to a static delegate that the caller sets, shared by all callers
 * and required before LoadLibrary runs.
 */
using System;

namespace EUSignCP.Android
{
    public class AndroidSpecific
    {
        public static Action<String> LoadLibraryDelegate { get; set; }

        public static void LoadLibrary(String path)
        {
            if(LoadLibraryDelegate == null)
            {
                throw new ArgumentException("Before create instanse of EUSignCP you must set AndroidSpecific.LoadLibraryDelegate to Java.Lang.Runtime.GetRuntime().LoadLibrary");
            }

            // The path is passed to the delegate unchanged.
            LoadLibraryDelegate(path);
        }
    }
}
