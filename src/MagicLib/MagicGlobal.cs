namespace MagicLib
{
    // Global helpers imported by the camera scripts
    public static class MagicGlobal
    {
    }
}
