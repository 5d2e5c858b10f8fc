using UnityEngine;

/// <summary>
/// Device player index.
/// </summary>
public enum PlayerIndex : int
{
    /// <summary>
    /// Any is 0, so One to Eight equal their player numbers.
    /// </summary>
    Any = 0,
    One = 1,
    Two = 2,
    Three = 3,
    Four = 4,
    Five = 5,
    Six = 6,
    Seven = 7,
    Eight = 8
}

/// <summary>
/// Enumeration of PS buttons.
/// </summary>
public enum PSButton : int
{
    /// <summary>
    /// These match CButton position for position, e.g. Cross and A are both 0, and R3 and RS are
    /// both 9.
    /// </summary>
    Cross = 0, Circle = 1, Square = 2, Triangle = 3, Select = 4, Start = 5, L1 = 6, R1 = 7, L3 = 8, R3 = 9
}

/// <summary>
/// Enumeration of controller buttons.
/// </summary>
public enum CButton : int
{
    A = 0, B = 1, X = 2, Y = 3, Back = 4, Start = 5, LB = 6, RB = 7, LS = 8, RS = 9
}

/// <summary>
/// Enumeration of controller sticks.
/// </summary>
public enum CStick : int
{
    Left = 0, Right = 1, DPad = 2
}

/// <summary>
/// Enumeration of controller axes.
/// </summary>
public enum CAxis : int
{
    LX = 0, LY = 1, RX = 2, RY = 3, LT = 4, RT = 5, DX = 6, DY = 7
}

[System.Flags]
public enum CPlatform
{
    /// <summary>
    /// Each platform has one bit, so platforms combine with OR. No member is 0, so the default
    /// value has no name.
    /// </summary>
    Windows = 0x0001,
    Linux = 0x0002,
    OSX = 0x0004,
    WSA = 0x0008,
    Android = 0x0010,
    IOS = 0x0020,
    WP8 = 0x0040,
    Wii = 0x0080,
    XBox360 = 0x0100,
    XBoxOne = 0x0200,
    PS3 = 0x0400,
    PS4 = 0x0800,
    PSP2 = 0x1000
}

public enum AnyBehaviour
{
    UseMappingOne,
    UseControllerOne,
    CheckAll
}
