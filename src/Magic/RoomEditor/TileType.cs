/*
 * Bit flags for the contents of a cell: combine them with | and test them with &. Ground | Wall is
 * 1 + 16 = 17, and None means no flag is set.
 */
using System;

namespace Magic.RoomEditor
{
    // What a cell of a room holds; a cell may hold several
    [Flags]
    public enum TileType
    {
        None = 0,
        Ground = 1 << 0,
        OneWay = 1 << 1,
        TemporaryGround = 1 << 2,
        Obstacle = 1 << 3,
        Wall = 1 << 4,
        DynamicFullWall = 1 << 5,
        ArtefactProtection = 1 << 6,
        Occuped = 1 << 7,
        simpleBlock = 1 << 8,
        bumper = 1 << 9,
        block = 1 << 10,
        Plateformer = 1 << 11,
        NoGroundTrigger = 1 << 12,
        Destructible = 1 << 13,
        Water = 1 << 14,
        Solid = 1 << 15,
        Lava = 1 << 16,
        Doors = 1 << 17,
    }
}
