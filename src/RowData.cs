/*
 * Holds the settings for one list row: its node, indent and styles, note, open state, and actions
 * for row, name and box presses.
 */
using System;
using UnityEngine;

namespace LorsaVel.TIMS
{
    internal class RowData
    {
        public Node Node;
        public int Indent;
        public bool Bold;
        public bool Selected;
        public bool NoBox;
        public Color? Color;
        public bool Red;
        public string Note;
        public bool? Open;
        public bool Plus;
        public Action OnRow;
        public Action OnName;
        public Action OnBox;
    }
}
