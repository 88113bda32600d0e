/*
 * Enumerations naming sort orders, chest sides and per-slot marks.
 */
using BepInEx.Configuration;
using System;

namespace LorsaVel.TIMS
{
    internal enum SortBy { Nothing, Name, Type, Weight, Quantity, Value }
    internal enum ChestSide { Front, Back, Left, Right }

    // A mark on one slot; None when it has none
    internal enum SlotMark { None, Keep, Fill }
}
