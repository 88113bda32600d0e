/*
 * Enumerations naming sort orders, chest sides and per-slot marks.
 */
using BepInEx.Configuration;
using System;

namespace LorsaVel.TIMS
{
    internal enum SortBy { Nothing, Name, Type, Weight, Quantity, Value }
    internal enum ChestSide { Front, Back, Left, Right }
    // What a chest is used for
    internal enum Use { Craft, Build, Load, Pickup, Refill, Pull, Void }

    // A mark on one slot; None when it has none
    internal enum SlotMark { None, Keep, Fill }
}
