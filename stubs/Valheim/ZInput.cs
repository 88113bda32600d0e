// Stand-in for the game: the input layer, reading the engine stand-in's keys; no gamepad here.
public static class ZInput
{
    public static bool IsNonClassicFunctionality() => false;
    public static bool IsGamepadActive() => false;
}
