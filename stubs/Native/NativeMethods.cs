// Stand-in for the native release functions of the parts' native-layout structs. The stand-in
// native side keeps nothing in that storage, so there is nothing to free.
public static unsafe partial class NativeMethods
{
    public static void DestroyString(void* str) { }

    public static void DestroySpecPort(void* port) { }

    public static void DestroyValue(void* value) { }
}
