// Stand-in for the native mobile tools plug-in: the desktop player has no native side, so the singleton does nothing.
public class NativeTools
{
    static NativeTools s_instance;
    public static NativeTools instance() { return s_instance ?? (s_instance = new NativeTools()); }
}
