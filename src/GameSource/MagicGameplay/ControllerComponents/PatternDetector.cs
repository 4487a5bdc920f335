/*
 * Answers tile-grid questions about the character's surroundings: roofs over the head, walls and
 * cliffs ahead or behind, climbable corners, one-way platforms, and distances to ground. Each
 * query takes a world point from the movement component (top, bottom, front, back or center of the
 * controller) and turns it into a cell with room.myRoom.WorldToCell. It then reads neighbouring
 * cells with GetGroundTileAtCoords and classifies their TileType flags through the small Is*
 * predicates in the middle of the class. Facing comes from the uturn component, so each check
 * mirrors for left and right. Many wall and cliff checks end by comparing the character's world x
 * with a point inside the cell, and LinkAllDependencies fills any of the three component links
 * left unset.
 */
using System.Collections.Generic;
using Magic.RoomEditor;
using UnityEngine;

/// <summary>
/// Holds no state beyond the three component links, so every query recomputes from the current
/// controller position and room grid. Row y + 1 is the row above row y throughout: the head checks
/// read y + 1 for the roof and the ground checks read y - 1 for the floor.
/// </summary>
public class PatternDetector : MagicBehavior
{
    /// <summary>
    /// Supplies the controller's world reference points (top, bottom, front, back, center,
    /// position), which every query maps to a cell.
    /// </summary>
    public BaseControllerMovement move;
    /// <summary>
    /// Supplies facing. GetSpriteDirection gives the sign used for left/right mirroring, while
    /// GetFrontDir, GetFrontDirInt and GetDownDirInt give grid steps that some checks follow
    /// instead.
    /// </summary>
    public UturnHandler uturn;
    /// <summary>
    /// Its myRoom is the tile grid every query reads. Most methods test it first and return false,
    /// zero or a zero vector when no room is set.
    /// </summary>
    public RoomChangeDetector room;

    /// <summary>
    /// Reports roof contact when the cell directly above the head cell holds solid or temporary
    /// ground and the head point, raised by yOffset, is at or above the point CellToWorld gives for
    /// the head's own cell at fractions .5 and yRatio. Example: if that point lies at y 4.3, a head
    /// at 4.25 gives false, and the result turns true once the head reaches 4.3.
    /// </summary>
    public bool IsHeadHittingRoof(float yRatio = 0.3f, float yOffset = 0f)
    {
        if (room.myRoom)
        {
            Vector3 headPos = move.GetControllerTop(true);
            headPos.y += yOffset;
            var cellPos = room.myRoom.WorldToCell(headPos);
            // A missing tile above the head counts as no roof rather than an error.
            var topCellData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y + 1);
            if (topCellData != null && IsGroundOrTemporaryGround(topCellData.type))
            {
                var roofHeightPos = room.myRoom.CellToWorld(cellPos.x, cellPos.y, .5f, yRatio);
                if (headPos.y >= roofHeightPos.y)
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    
    /// <summary>
    /// Same roof test as IsHeadHittingRoof, but sampled at two head points: one xOffset ahead of
    /// the facing direction and one xOffset behind it. A roof over either edge of the crouched body
    /// therefore counts. The tiles above both points are read without a null test, so both sampled
    /// columns must lie inside the room grid.
    /// </summary>
    public bool IsHeadHittingRoofCrounch(float xOffset = 0.2f, float yRatio = 0.3f)
    {
        if (room.myRoom)
        {
            Vector3 headPos = move.GetControllerTop(true);
            Vector3 headPosBack = headPos;
            // Multiplying by the sprite direction puts headPos in front and headPosBack behind
            // whichever way the character faces. For example, xOffset 0.2 while facing left (-1)
            // moves headPos to x - 0.2 and headPosBack to x + 0.2.
            headPos.x += xOffset * uturn.GetSpriteDirection();
            headPosBack.x -= xOffset * uturn.GetSpriteDirection();
            var cellPos = room.myRoom.WorldToCell(headPos);
            var topCellData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y + 1);
            
            // The front sample is tried first and returns as soon as it hits, so the back sample
            // is only read when the front one finds no roof.
            if (IsGroundOrTemporaryGround(topCellData.type))
            {
                var roofHeightPos = room.myRoom.CellToWorld(cellPos.x, cellPos.y, .5f, yRatio);
                if (headPos.y >= roofHeightPos.y)
                {
                    return true;
                }
            }
            
            var cellPosBack = room.myRoom.WorldToCell(headPosBack);
            var topCellDataBack = room.myRoom.GetGroundTileAtCoords(cellPosBack.x, cellPosBack.y + 1);
            if (IsGroundOrTemporaryGround(topCellDataBack.type))
            {
                var roofHeightPos = room.myRoom.CellToWorld(cellPos.x, cellPos.y, .5f, yRatio);
                if (headPosBack.y >= roofHeightPos.y)
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    /// <summary>
    /// Samples one world unit above the top of the controller, so climbing only goes on while the
    /// wall still rises past the head.
    /// </summary>
    public bool HasWallToKeepClimbing()
    {
        if (room.myRoom)
        {
            Vector3 headPos = move.GetControllerTop(true);
            return HasWallToKeepClimbing(headPos + Vector3.up);
        }
        return false;
    }
    
    /// <summary>
    /// Looks at the cell one unit away from target, on the side opposite the facing sign: facing
    /// right (+1) moves the sample left. The result is true when that cell is solid or temporary
    /// ground. Mathf.Sign returns 1 for zero, so a zero direction behaves like facing right.
    /// </summary>
    public bool HasWallToKeepClimbing(Vector2 target)
    {
        if (room.myRoom)
        {
            var cellPos = room.myRoom.WorldToCell(target + Mathf.Sign(uturn.GetSpriteDirection()) * Vector2.left);
            var topCellData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y);
            if (topCellData != null && IsGroundOrTemporaryGround(topCellData.type))
            {
                return true;
            }
        }
        return false;
    }
    

    /// <summary>
    /// Reads the cell nbBlockToCeiling rows above the head cell and tests it for the Ground flag.
    /// With the default 1 this is the cell directly above the head. The tile is read without a null
    /// test, so that row must exist in the grid.
    /// </summary>
    public bool IsAtHighHeight(int nbBlockToCeiling = 1)
    {
        if (room.myRoom)
        {
            Vector3 headPos = move.GetControllerTop(true);
            var cellPos = room.myRoom.WorldToCell(headPos);
            var topCellData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y + nbBlockToCeiling);
            if (topCellData.type == TileType.Ground || (topCellData.type & TileType.Ground) != 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Delegates to IsCellHittingOneWay with the head's own cell. It reads room.myRoom without the
    /// room test the other queries use, so a room must already be set.
    /// </summary>
    public bool IsHeadHittingOneWay(float yRatio = 0.3f)
    {
        var cellPos = room.myRoom.WorldToCell(move.GetControllerTop(true));
        if (IsCellHittingOneWay(cellPos, yRatio))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True when the cell just above the foot point (raised by offsetY) is exactly OneWay and the
    /// cell above that is not solid or temporary ground. This means the feet sit inside a one-way
    /// tile with room to rise. A one-way tile carrying any extra flag fails the exact equality.
    /// </summary>
    public bool IsPlayerFootStuckInOneWay(float offsetY = 0.1f)
    {
        var footPos = move.GetControllerBottom(false);
        footPos.y += offsetY;
        var cellPos = room.myRoom.WorldToCell(footPos); //Cell au dessus du pied
        var currentData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y);
        var upData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y + 1);
        if (currentData.type == TileType.OneWay && !IsGroundOrTemporaryGround(upData.type))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Keeps the foot x and takes y from the middle of the cell above the foot cell, giving a
    /// target one row up at the current horizontal position. It expects room.myRoom to be set.
    /// </summary>
    public Vector2 GetUpCellPos()
    {
        var footPos = move.GetControllerBottom(false);
        var cellPos = room.myRoom.WorldToCell(footPos);
        var worldPosCell = room.myRoom.CellToWorld(new Vector2Int(cellPos.x, cellPos.y + 1), TextAnchor.MiddleCenter); //Cell au dessus du pied
        var finalPos = new Vector2(footPos.x, worldPosCell.y);
        return finalPos;
    }
    
    /// <summary>
    /// Takes the cell from the caller but still measures against the live head point. The result is
    /// true when the cell carries the OneWay flag, the tile below it exists, and the head is at or
    /// above the cell's yRatio height. The tile below only has to exist; its type is never
    /// examined.
    /// </summary>
    public bool IsCellHittingOneWay(Vector2Int cell, float yRatio = 0.3f)
    {
        if (room.myRoom)
        {
            Vector3 headPos = move.GetControllerTop(true);
            Vector2Int cellPos = cell;
            var currentData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y);
            var downData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y - 1);
            if (currentData != null && downData != null && (currentData.type & TileType.OneWay) > 0)
            {
                var roofHeightPos = room.myRoom.CellToWorld(cellPos.x, cellPos.y, .5f, yRatio);
                if (headPos.y >= roofHeightPos.y)
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    /// <summary>
    /// True when the cell above pos, or the cell at pos, has the OneWay flag. The upper tile must
    /// exist for either case to count.
    /// </summary>
    public bool IsBlocOneUpOneway(Vector2 pos)
    {
        if (room.myRoom)
        {
            var cellPos = room.myRoom.WorldToCell(pos);
            var currentData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y);
            var upData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y + 1);
            if (upData != null && ((upData.type & TileType.OneWay) > 0 || (currentData.type & TileType.OneWay) > 0))
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Flag test, so a one-way tile that also carries other flags still counts.
    /// </summary>
    public bool IsBlocOneway(Vector2 pos)
    {
        if (room.myRoom)
        {
            var cellPos = room.myRoom.WorldToCell(pos);
            var currentData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y);
            if (currentData != null && (currentData.type & TileType.OneWay) > 0 )
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Unlike IsBlocOneway, the property pattern requires the type to equal OneWay exactly, so a
    /// one-way tile with any other flag fails. notMyRoom lets the caller query another RoomData
    /// instead of the current room; null falls back to room.myRoom.
    /// </summary>
    public bool IsBlocOnewayUnique(Vector2 pos, RoomData notMyRoom = null)
    {
        RoomData myRoom = notMyRoom != null ? notMyRoom : room.myRoom;

        if (myRoom)
        {
            var cellPos = myRoom.WorldToCell(pos);
            var currentData = myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y);
            if (currentData is {type: TileType.OneWay})
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Only the solid Ground flag counts here; one-way and temporary ground return false.
    /// </summary>
    public bool IsBlocGround(Vector2 pos)
    {
        if (room.myRoom)
        {
            var cellPos = room.myRoom.WorldToCell(pos);
            var currentData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y);
            if (currentData != null && IsGround(currentData.type))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Accepts any of the three ground flags: solid, one-way or temporary.
    /// </summary>
    public bool IsBlocAnyGround(Vector2 pos)
    {
        if (room.myRoom)
        {
            var cellPos = room.myRoom.WorldToCell(pos);
            var currentData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y);
            if (currentData != null && IsAnyGround(currentData.type))
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Follows IsNoneOrOneWay: true for one-way tiles and for cells that are exactly None or
    /// exactly Obstacle.
    /// </summary>
    public bool IsBlocNoneOrOneWay(Vector2 pos)
    {
        if (room.myRoom)
        {
            var cellPos = room.myRoom.WorldToCell(pos);
            var currentData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y);
            if (currentData != null && IsNoneOrOneWay(currentData.type))
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// True when the cell at the tested position has none of the ground flags. The tile is read
    /// without a null test, so the position must be inside the grid.
    /// </summary>
    public bool IsBlocNextToOneWayEmpty(Vector2 blocToTestPos)
    {
        if (room.myRoom)
        {
            var cellPos = room.myRoom.WorldToCell(blocToTestPos);
            var currentData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y);
            if (!IsAnyGround(currentData.type))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Scans the column one step ahead of the bottom-front point's cell, in the sprite direction,
    /// over rows y to y + wallMaxSize - 1, for solid or temporary ground. With the default 2 this
    /// covers the foot row and the row above. When a wall is found and checkPosInCell is set, the
    /// front point must also have reached the lower center of its own cell in the facing direction.
    /// Example: facing right with that center at x 5.5, a front point at 5.4 gives false and one at
    /// 5.6 gives true.
    /// </summary>
    public bool HasWallInFront(bool checkPosInCell = true, int wallMaxSize = 2)
    {
        if (room.myRoom)
        {
            Vector2 frontPos = move.GetControllerBottomFront(uturn, true);
            var dir = uturn.GetSpriteDirection();
            Vector2Int cellPos = room.myRoom.WorldToCell(frontPos);
            bool goodCell = false;
            for (int i = 0; i < wallMaxSize; i++)
            {
                // The (int) cast truncates the sprite direction toward zero, so the scan only
                // moves in whole-cell steps.
                var cellData = room.myRoom.GetGroundTileAtCoords(cellPos.x + (int) dir, cellPos.y + i);
                if (cellData != null && IsGroundOrTemporaryGround(cellData.type))
                {
                    goodCell = true;
                    break;
                }
            }
            
            // The loop only records that some row in the range is a wall; which row it was does
            // not affect the position test.
            if (goodCell)
            {
                if (checkPosInCell)
                {
                    Vector2 frontInCell = room.myRoom.CellToWorld(cellPos.x, cellPos.y, TextAnchor.LowerCenter);
                    if (dir >= 0)
                    {
                        return frontInCell.x <= frontPos.x;
                    }
                    return frontInCell.x >= frontPos.x;
                }

                return true;
            }
        }
        return false;
    }
    
    
    
    /// <summary>
    /// Writes one entry per existing slot. toFill.Count sets how many rows are examined, starting
    /// at the row of a point 0.1 above the bottom-front, in the column xOffset front steps away.
    /// Entries are overwritten and never added, and the list is left untouched when no room is set.
    /// The caller must size the list before calling.
    /// </summary>
    public virtual void FillWallInFront(ref List<bool> toFill, int xOffset = 1)
    {
        if (room.myRoom)
        {
            Vector2 frontPos = move.GetControllerBottomFront(uturn, true) + Vector3.up * 0.1f;
            Vector2Int cellPos = room.myRoom.WorldToCell(frontPos);
            var dir = uturn.GetSpriteDirection();

            for (int i = 0; i < toFill.Count; i++)
            {
                // The offset follows GetFrontDir, so a front direction with a y component shifts
                // the scanned rows as well as the column.
                var cellData = room.myRoom.GetGroundTileAtCoords(cellPos.x + (int) uturn.GetFrontDir().x * xOffset, cellPos.y + i + (int) uturn.GetFrontDir().y);
                if (cellData != null && IsGroundOrTemporaryGround(cellData.type))
                {
                    Vector2 frontInCell = new Vector2();
                    // For temporary ground, the anchor is the lower-left corner of the character's
                    // cell when facing right and the lower-right corner when facing left, instead
                    // of the lower center. The position test then passes once the front point is
                    // past that back edge, rather than past the middle of the cell.
                    if ((cellData.type & TileType.TemporaryGround) > 0)
                    {
                        frontInCell = dir >= 0 ? room.myRoom.CellToWorld(cellPos.x, cellPos.y, TextAnchor.LowerLeft) : room.myRoom.CellToWorld(cellPos.x, cellPos.y, TextAnchor.LowerRight);
                    }
                    else
                    {
                        frontInCell = room.myRoom.CellToWorld(cellPos.x, cellPos.y, TextAnchor.LowerCenter);
                    }
                    // Each row gets its own position test, but every row compares the same two
                    // points, so all wall rows of one kind share the same outcome.
                    toFill[i] = dir >= 0 ? frontInCell.x <= frontPos.x : frontInCell.x >= frontPos.x;
                }
                else
                {
                    toFill[i] = false;
                }
            }
        }
    }

    /// <summary>
    /// One-cell version of the wall test: only the cell one front step from the bottom-front point
    /// is read, or from the center-front point when fromCenter is set. occupedCellToo lets an
    /// Obstacle-flagged cell count as a wall as well. With fromOtherThread the step is the sprite
    /// direction as a pure horizontal vector instead of GetFrontDir, so the cell above or below is
    /// never chosen.
    /// </summary>
    public virtual bool HasSmallWallInFront(bool checkPosInCell = true, bool fromCenter = false, bool occupedCellToo = false, bool fromOtherThread = false)
    {
        if (room.myRoom)
        {
            Vector2 frontPos = fromCenter ? (Vector2) move.GetControllerCenterFront(uturn, true) : move.GetControllerBottomFront(uturn, true);
            var dirVector = fromOtherThread ? uturn.GetSpriteDirection() * Vector2.right: uturn.GetFrontDir();
            Vector2Int cellPos = room.myRoom.WorldToCell(frontPos);
            var cellData = room.myRoom.GetGroundTileAtCoords(cellPos.x + (int) dirVector.x, cellPos.y + (int) dirVector.y);
            if (cellData != null)
            {
                if (IsGroundOrTemporaryGround(cellData.type) || (occupedCellToo && IsOccuped(cellData.type)))
                {
                    // The position test uses the lower center of the character's own cell and
                    // passes once the front point has reached it in the facing direction.
                    if (checkPosInCell)
                    {
                        Vector2 frontInCell = room.myRoom.CellToWorld(cellPos.x, cellPos.y, TextAnchor.LowerCenter);
                        if (uturn.GetSpriteDirection() >= 0)
                        {
                            return frontInCell.x <= frontPos.x;
                        }
                        return frontInCell.x >= frontPos.x;
                    }
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Reads the cells 1 to sizeOfWall rows below the foot cell, because the offset is (0,-1) plus
    /// i times (0,-1). It returns false as soon as one of them has any ground flag, and true only
    /// when all are free. Example: sizeOfWall 2 with foot cell (3,8) checks (3,7) and then (3,6).
    /// It expects a room and in-grid tiles, since neither is null-tested.
    /// </summary>
    public bool CheckGoodWallForClimb(int sizeOfWall)
    {
        Vector2 pivotPos = move.GetControllerBottom(false);
        Vector2Int cellPos = room.myRoom.WorldToCell(pivotPos);
        for (int i = 0; i < sizeOfWall; i++)
        {
                Vector2Int CheckCellPosUp = cellPos + new Vector2Int(0, -1) + i * new Vector2Int(0, -1);
                var cellDataUp =
                    room.myRoom.GetGroundTileAtCoords(CheckCellPosUp.x, CheckCellPosUp.y);

                if (IsAnyGround(cellDataUp.type))
                {
                    return false;
                }
        }

        return true;
    }
    
    /// <summary>
    /// Requires both the cell one front step ahead and the cell above it to be solid or temporary
    /// ground. When checkPosInCell is set, the front point must also have reached the lower center
    /// of its own cell in the facing direction. The lower cell is checked first, and a failure
    /// there returns false without looking at the upper one.
    /// </summary>
    public bool HasAtLeast2BlockWallInFront(bool checkPosInCell = true, bool fromCenter = false)
    {
        if (room.myRoom)
        {
            Vector2 frontPos = fromCenter ? move.GetControllerCenterFront(uturn, true) : move.GetControllerBottomFront(uturn, true);
            var dir = uturn.GetSpriteDirection();
            Vector2Int cellPos = room.myRoom.WorldToCell(frontPos);

            var cellDataUp = room.myRoom.GetGroundTileAtCoords(cellPos.x + (int) uturn.GetFrontDir().x, cellPos.y + (int) uturn.GetFrontDir().y);
            var cellDataUpUp = room.myRoom.GetGroundTileAtCoords(cellPos.x + (int) uturn.GetFrontDir().x, cellPos.y + 1 + (int) uturn.GetFrontDir().y);

            bool goodForWall = false;
            if (cellDataUp != null && (IsGroundOrTemporaryGround(cellDataUp.type)))
            {
                if (checkPosInCell)
                {
                    Vector2 frontInCell = room.myRoom.CellToWorld(cellPos.x, cellPos.y, TextAnchor.LowerCenter);
                    goodForWall = dir >= 0 ? frontInCell.x <= frontPos.x : frontInCell.x >= frontPos.x;
                }
                else
                {
                    goodForWall = true;
                }
            }

            if (!goodForWall)
            {
                return false;
            }
            
            if (cellDataUpUp != null && (IsGroundOrTemporaryGround(cellDataUpUp.type)))
            {
                if (checkPosInCell)
                {
                    Vector2 frontInCell = room.myRoom.CellToWorld(cellPos.x, cellPos.y, TextAnchor.LowerCenter);
                    return dir >= 0 ? frontInCell.x <= frontPos.x : frontInCell.x >= frontPos.x;
                }

                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Mirror of HasWallInFront for the back edge. It scans the column one step behind the
    /// bottom-back point's cell (x minus the sprite direction) over wallMaxSize rows. The position
    /// test is reversed: facing right, it passes when the back point is at or left of the cell's
    /// lower center, and facing left when it is at or right of it.
    /// </summary>
    public bool HasWallInBack(bool checkPosInCell = true, int wallMaxSize = 2)
    {
        if (room.myRoom)
        {
            Vector2 backPos = move.GetControllerBottomBack(uturn, true);
            var dir = uturn.GetSpriteDirection();
            Vector2Int cellPos = room.myRoom.WorldToCell(backPos);
            bool goodCell = false;
            for (int i = 0; i < wallMaxSize; i++)
            {
                var cellData = room.myRoom.GetGroundTileAtCoords(cellPos.x - (int) dir, cellPos.y + i);
                if (cellData != null && IsGroundOrTemporaryGround(cellData.type))
                {
                    goodCell = true;
                    break;
                }
            }
            
            if (goodCell)
            {
                if (checkPosInCell)
                {
                    Vector2 frontInCell = room.myRoom.CellToWorld(cellPos.x, cellPos.y, TextAnchor.LowerCenter);
                    if (dir < 0)
                    {
                        return frontInCell.x <= backPos.x;
                    }
                    return frontInCell.x >= backPos.x;
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Behind-the-character counterpart of FillWallInFront. It always steps one cell against
    /// GetFrontDir, which subtracts the front y from each row as well. Solid and temporary ground
    /// share the same lower-center position test.
    /// </summary>
    public virtual void FillWallInBack(ref List<bool> toFill)
    {
        if (room.myRoom)
        {
            Vector2 backPos = move.GetControllerBottomBack(uturn, true);
            var dir = uturn.GetSpriteDirection();
            Vector2Int cellPos = room.myRoom.WorldToCell(backPos);
            for (int i = 0; i < toFill.Count; i++)
            {
                var cellPosX = cellPos.x - (int) uturn.GetFrontDir().x;
                var cellPosY = cellPos.y + i - (int) uturn.GetFrontDir().y;
                var cellData = room.myRoom.GetGroundTileAtCoords(cellPosX, cellPosY);
                if (cellData != null && IsGroundOrTemporaryGround(cellData.type))
                {
                    Vector2 frontInCell = room.myRoom.CellToWorld(cellPos.x, cellPos.y, TextAnchor.LowerCenter);
                    toFill[i] = dir < 0 ? frontInCell.x <= backPos.x : frontInCell.x >= backPos.x;
                }
                else
                {
                    toFill[i] = false;
                }
            }
        }
    }

    /// <summary>
    /// With fromCenter the sample point is the controller center rather than the bottom-back point.
    /// The position anchor sits at the cell's bottom, at x fraction .5 + direction * 0.15: for
    /// example .65 facing right or .35 facing left. The test passes when the back point is at or
    /// left of that anchor facing right, and at or right of it facing left.
    /// </summary>
    public bool HasSmallWallInBack(bool checkPosInCell = true, bool fromCenter = false, bool occupedCellToo = false, bool fromOtherThread = false)
    {
        if (room.myRoom)
        {
            Vector2 backPos = fromCenter ? (Vector2) move.GetControllerCenter() : move.GetControllerBottomBack(uturn, true);
            var dir = fromOtherThread ? uturn.GetSpriteDirection() * Vector2.right : uturn.GetFrontDir();
            Vector2Int cellPos = room.myRoom.WorldToCell(backPos);
            var cellData = room.myRoom.GetGroundTileAtCoords(cellPos.x - (int) dir.x, cellPos.y + -(int) dir.y);
            if (cellData != null)
            {
                if (IsGroundOrTemporaryGround(cellData.type) || (occupedCellToo && IsOccuped(cellData.type)))
                {
                    if (checkPosInCell)
                    {
                        Vector2 frontInCell = room.myRoom.CellToWorld(cellPos.x, cellPos.y, .5f + uturn.GetSpriteDirection() * 0.15f, 0);
                        if (uturn.GetSpriteDirection() >= 0)
                        {
                            return frontInCell.x >= backPos.x;
                        }
                        return frontInCell.x <= backPos.x;
                    }
                    return true;
                }
            }
        }

        return false;
    }


    /// <summary>
    /// True when the cell dirOffset front steps ahead, with its row shifted by the front y, has the
    /// Obstacle or NoGroundTrigger flag. No position test is applied.
    /// </summary>
    public bool HasObstacleInFront(int dirOffset = 1)
    {
        if (room.myRoom)
        {
            Vector2 frontPos = move.GetControllerBottomFront(uturn, true);
            var dir = uturn.GetSpriteDirection();
            Vector2Int cellPos = room.myRoom.WorldToCell(frontPos);
            var cellData = room.myRoom.GetGroundTileAtCoords(cellPos.x + (int) uturn.GetFrontDir().x * dirOffset, cellPos.y + (int) uturn.GetFrontDir().y);
            if (cellData != null && IsObstacle(cellData.type))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Walks from the bottom-front cell back toward the bottom-back cell one column at a time,
    /// looking for a drop at least three cells deep. A match needs ground under the current cell
    /// and nothing at the next column's current row or the two rows below it. The first matching
    /// column decides the result through the usual lower-center position test. Example: front x 6,
    /// back x 4, facing right tests columns 6 and 5 in the loop, then column 4 after it.
    /// </summary>
    public bool HasBigCliffInFront()
    {
        if (room.myRoom)
        {
            Vector3 frontPos = move.GetControllerBottomFront(uturn, true);
            Vector2Int cellPos = room.myRoom.WorldToCell(frontPos);
            Vector3 backPos = move.GetControllerBottomBack(uturn, true);
            Vector2Int cellPosBack = room.myRoom.WorldToCell(backPos);
            var dir = uturn.GetSpriteDirection();

            while (cellPos.x != cellPosBack.x)
            {
                Magic.RoomEditor.TileData downData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y - 1);
                int nextX = cellPos.x + (int) dir;
                var cellData = room.myRoom.GetGroundTileAtCoords(nextX, cellPos.y);
                var downDataNext = room.myRoom.GetGroundTileAtCoords(nextX, cellPos.y - 1);
                // The third row down is not null-tested with the others, so that row must exist
                // wherever the other three tiles do.
                var downDataNextNext = room.myRoom.GetGroundTileAtCoords(nextX, cellPos.y - 2);
                if (cellData != null && downDataNext != null && downData != null 
                                     && IsAnyGround(downData.type) && !IsAnyGround(cellData.type) && !IsAnyGround(downDataNext.type) && !IsAnyGround(downDataNextNext.type))
                {
                    Vector2 frontInCell = room.myRoom.CellToWorld(cellPos.x, cellPos.y, TextAnchor.LowerCenter);
                    if (dir >= 0)
                    {
                        return frontInCell.x <= frontPos.x;
                    }
                    return frontInCell.x >= frontPos.x;
                }

                cellPos.x -= (int) dir;
            }

            // The loop stops before testing the back column itself, so the same pattern is applied
            // once more at the cell where the walk ended.
            var cellDataBack = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y - 1);
            var cellDataDirNextDown = room.myRoom.GetGroundTileAtCoords(cellPos.x + (int) dir, cellPos.y);
            var cellDataDirNext = room.myRoom.GetGroundTileAtCoords(cellPos.x + (int) dir, cellPos.y - 1);
            var cellDataDirNextNextDown = room.myRoom.GetGroundTileAtCoords(cellPos.x + (int) dir, cellPos.y - 2);
            if (cellDataDirNextDown != null && cellDataDirNext != null && cellDataBack != null 
                                            && IsAnyGround(cellDataBack.type) && !IsAnyGround(cellDataDirNextDown.type) && !IsAnyGround(cellDataDirNext.type) && !IsAnyGround(cellDataDirNextNextDown.type))
            {
                Vector2 frontInCell = room.myRoom.CellToWorld(cellPos.x, cellPos.y, TextAnchor.LowerCenter);
                if (dir >= 0)
                {
                    return frontInCell.x <= frontPos.x;
                }
                return frontInCell.x >= frontPos.x;
            }
        }

        return false;
    }
    
    
    /// <summary>
    /// Two-deep cliff test that follows the uturn grid directions instead of plain left/right. Down
    /// is GetDownDirInt and next is one frontDir step, so the pattern still holds when those
    /// vectors are rotated. A match needs ground in the down cell, and no ground in the next cell
    /// or the cell below it. The first matching column decides through the lower-center position
    /// test; otherwise the cell where the walk stopped gets the same test after the loop.
    /// </summary>
    public virtual bool HasCliffInFront()
    {
        if (room.myRoom)
        {
            Vector3 frontPos = move.GetControllerBottomFront(uturn, true);
            Vector2Int cellPos = room.myRoom.WorldToCell(frontPos);
            Vector3 backPos = move.GetControllerBottomBack(uturn, true);
            Vector2Int cellPosBack = room.myRoom.WorldToCell(backPos);
            var dir = uturn.GetSpriteDirection();
            Vector2Int frontDir = uturn.GetFrontDirInt();
            Vector2Int downDir = uturn.GetDownDirInt();
            
            // Caps the walk at 10 steps. The loop condition compares only x, so when frontDir has
            // no x component the x would never reach the back cell and the loop would not end
            // without this cap.
            int numberMaxOfTestSinceRotation = 0;

            while (cellPos.x != cellPosBack.x && numberMaxOfTestSinceRotation < 10)
            {
                numberMaxOfTestSinceRotation++;
                Magic.RoomEditor.TileData downData = room.myRoom.GetGroundTileAtCoords(cellPos.x + downDir.x, cellPos.y + downDir.y);
                int nextX = cellPos.x + frontDir.x;
                var cellData = room.myRoom.GetGroundTileAtCoords(nextX, cellPos.y + frontDir.y);
                var downDataNext = room.myRoom.GetGroundTileAtCoords(nextX + downDir.x, cellPos.y + frontDir.y+ downDir.y);
                if (cellData != null && downDataNext != null && downData != null 
                                     && IsAnyGround(downData.type) && !IsAnyGround(cellData.type) && !IsAnyGround(downDataNext.type))
                {
                    Vector2 frontInCell = room.myRoom.CellToWorld(cellPos.x, cellPos.y, TextAnchor.LowerCenter);
                    if (dir >= 0)
                    {
                        return frontInCell.x <= frontPos.x;
                    }
                    return frontInCell.x >= frontPos.x;
                }

                // Stepping by the whole frontDir moves back along the front axis, which can change
                // y as well as x.
                cellPos -= frontDir;
            }
            var cellDataBack = room.myRoom.GetGroundTileAtCoords(cellPos.x + downDir.x, cellPos.y + downDir.y);
            var cellDataDirNext = room.myRoom.GetGroundTileAtCoords(cellPos.x + frontDir.x, cellPos.y + frontDir.y);
            var cellDataDirNextDown = room.myRoom.GetGroundTileAtCoords(cellPos.x + frontDir.x + downDir.x, cellPos.y + frontDir.y + downDir.y);

            if (cellDataDirNext != null && cellDataDirNextDown != null && cellDataBack != null 
                                        && IsAnyGround(cellDataBack.type) && !IsAnyGround(cellDataDirNext.type) && !IsAnyGround(cellDataDirNextDown.type))
            {
                Vector2 frontInCell = room.myRoom.CellToWorld(cellPos.x, cellPos.y, TextAnchor.LowerCenter);
                if (dir >= 0)
                {
                    return frontInCell.x <= frontPos.x;
                }
                return frontInCell.x >= frontPos.x;
            }
        }

        return false;
    }

    /// <summary>
    /// Looks for a two-deep drop distance columns ahead of each tested column, instead of one
    /// column ahead. Columns are visited back from the front cell in strides of distance, and the
    /// last stride is shortened so the walk lands exactly on the back column. Example: front x 10,
    /// back x 7, distance 2, facing right visits 10, then 8, then 7, where the loop stops and the
    /// post-loop test runs.
    /// </summary>
    public bool HasCliffInFrontWithDistance(int distance)
    {
        if (room.myRoom)
        {
            Vector3 frontPos = move.GetControllerBottomFront(uturn, true);
            Vector2Int cellPos = room.myRoom.WorldToCell(frontPos);
            Vector3 backPos = move.GetControllerBottomBack(uturn, true);
            Vector2Int cellPosBack = room.myRoom.WorldToCell(backPos);
            var dir = uturn.GetSpriteDirection();

            while (cellPos.x != cellPosBack.x)
            {
                Magic.RoomEditor.TileData downData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y - 1);
                int nextX = cellPos.x + distance * (int) dir;
                var cellData = room.myRoom.GetGroundTileAtCoords(nextX, cellPos.y);
                var downDataNext = room.myRoom.GetGroundTileAtCoords(nextX, cellPos.y - 1);
                if (cellData != null && downDataNext != null && downData != null 
                                     && IsAnyGround(downData.type) && !IsAnyGround(cellData.type) && !IsAnyGround(downDataNext.type))
                {
                    Vector2 frontInCell = room.myRoom.CellToWorld(cellPos.x, cellPos.y, TextAnchor.LowerCenter);
                    if (dir >= 0)
                    {
                        return frontInCell.x <= frontPos.x;
                    }
                    return frontInCell.x >= frontPos.x;
                }

                // Mathf.Min keeps the stride from stepping past the back column, which would make
                // the x-equality loop condition miss it.
                cellPos.x -= (int) dir * Mathf.Min(distance, Mathf.Abs(cellPos.x - cellPosBack.x));
            }

            var cellDataBack = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y - 1);
            var cellDataDirNext = room.myRoom.GetGroundTileAtCoords(cellPos.x + distance * (int) dir, cellPos.y);
            var cellDataDirNextDown = room.myRoom.GetGroundTileAtCoords(cellPos.x + distance * (int) dir, cellPos.y - 1);
            if (cellDataDirNext != null && cellDataDirNextDown != null && cellDataBack != null 
                                        && IsAnyGround(cellDataBack.type) && !IsAnyGround(cellDataDirNext.type) && !IsAnyGround(cellDataDirNextDown.type))
            {
                Vector2 frontInCell = room.myRoom.CellToWorld(cellPos.x, cellPos.y, TextAnchor.LowerCenter);
                if (dir >= 0)
                {
                    return frontInCell.x <= frontPos.x;
                }
                return frontInCell.x >= frontPos.x;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Back-edge counterpart of HasCliffInFront. It starts at the bottom-back cell, walks toward
    /// the front cell by frontDir under the same 10-step cap, and looks one frontDir step behind
    /// each tested cell. It also requires the tested cell itself to be free of ground, so a point
    /// already inside ground does not count as standing at an edge. The cell where the walk stopped
    /// is tested again after the loop.
    /// </summary>
    public virtual bool HasCliffInBack()
    {
        if (room.myRoom)
        {
            Vector3 backPos = move.GetControllerBottomBack(uturn, true);
            Vector2Int cellPos = room.myRoom.WorldToCell(backPos);
            Vector3 FrontPos = move.GetControllerBottomFront(uturn, true);
            Vector2Int cellPosFront = room.myRoom.WorldToCell(FrontPos);
            var dir = uturn.GetSpriteDirection();
            Vector2Int frontDir = uturn.GetFrontDirInt();
            Vector2Int downDir = uturn.GetDownDirInt();
            
            int numberMaxOfTestSinceRotation = 0;

            while (cellPos.x != cellPosFront.x && numberMaxOfTestSinceRotation < 10)
            {
                numberMaxOfTestSinceRotation++;
                Magic.RoomEditor.TileData currentData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y);
                Magic.RoomEditor.TileData downData = room.myRoom.GetGroundTileAtCoords(cellPos.x + downDir.x, cellPos.y + downDir.y);
                int nextX = cellPos.x - frontDir.x;
                // Subtracting frontDir from both coordinates moves one step backward along the
                // rotated front axis.
                var cellData = room.myRoom.GetGroundTileAtCoords(nextX, cellPos.y - frontDir.y);
                var downDataNext = room.myRoom.GetGroundTileAtCoords(nextX + downDir.x, cellPos.y- frontDir.y + downDir.y);
                if (currentData != null && cellData != null && downDataNext != null && downData != null 
                                        && !IsAnyGround(currentData.type) && IsAnyGround(downData.type) && !IsAnyGround(cellData.type) && !IsAnyGround(downDataNext.type))
                {
                    Vector2 frontInCell = room.myRoom.CellToWorld(cellPos.x, cellPos.y, TextAnchor.LowerCenter);
                    if (dir <= 0)
                    {
                        return frontInCell.x >= backPos.x;
                    }
                    return frontInCell.x <= backPos.x;
                }

                cellPos += frontDir;
            }

            var cellDataCurrent = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y);
            var cellDataBack = room.myRoom.GetGroundTileAtCoords(cellPos.x + downDir.x, cellPos.y + downDir.y);
            var cellDataDirNext = room.myRoom.GetGroundTileAtCoords(cellPos.x - frontDir.x, cellPos.y - frontDir.y);
            var cellDataDirNextDown = room.myRoom.GetGroundTileAtCoords(cellPos.x - frontDir.x + downDir.x, cellPos.y - frontDir.y +  downDir.y);
            
            if (cellDataCurrent != null && cellDataDirNext != null && cellDataDirNextDown != null && cellDataBack != null 
                                        && !IsAnyGround(cellDataCurrent.type) && IsAnyGround(cellDataBack.type) && !IsAnyGround(cellDataDirNext.type) && !IsAnyGround(cellDataDirNextDown.type))
            {
                Vector2 frontInCell = room.myRoom.CellToWorld(cellPos.x, cellPos.y, TextAnchor.LowerCenter);
                if (dir >= 0)
                {
                    return frontInCell.x >= backPos.x;
                }
                return frontInCell.x <= backPos.x;
            }
        }

        return false;
    }

    /// <summary>
    /// Variant of HasCliffInBack that builds its step from GetFrontDir truncated to ints but always
    /// treats y - 1 as down. After the usual loop and post-loop test, it tries a pattern one column
    /// further out: the cell one step back must be free with ground under it, and the cell two
    /// steps back must be free along with the cell below it.
    /// </summary>
    public bool HasCliffInBackCornerTriggerEnnemi()
    {
        if (room.myRoom)
        {
            Vector3 backPos = move.GetControllerBottomBack(uturn, true);
            Vector2Int cellPos = room.myRoom.WorldToCell(backPos);
            Vector3 frontPos = move.GetControllerBottomFront(uturn, true);
            Vector2Int cellPosFront = room.myRoom.WorldToCell(frontPos);
            var dir = uturn.GetSpriteDirection();
            Vector2Int frontDir = new Vector2Int((int)uturn.GetFrontDir().x, (int)uturn.GetFrontDir().y);
            // The same 10-step cap as HasCliffInBack bounds the x-only loop condition when the
            // front step has no x component.
            int numberMaxOfTestSinceRotation = 0;

            while (cellPos.x != cellPosFront.x && numberMaxOfTestSinceRotation < 10)
            {
                numberMaxOfTestSinceRotation++;
                Magic.RoomEditor.TileData currentData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y);
                Magic.RoomEditor.TileData downData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y - 1);
                var cellData = room.myRoom.GetGroundTileAtCoords(cellPos.x + -1 * frontDir.x, cellPos.y + -1 * frontDir.y);
                var downDataNext = room.myRoom.GetGroundTileAtCoords(cellPos.x + -1 * frontDir.x, cellPos.y - 1 + -1 * frontDir.y);
                if (currentData != null && cellData != null && downDataNext != null && downData != null 
                                        && !IsAnyGround(currentData.type) && IsAnyGround(downData.type) && !IsAnyGround(cellData.type) && !IsAnyGround(downDataNext.type))
                {
                    Vector2 frontInCell = room.myRoom.CellToWorld(cellPos.x, cellPos.y, TextAnchor.LowerCenter);
                    if (dir <= 0)
                    {
                        return frontInCell.x >= backPos.x;
                    }
                    return frontInCell.x <= backPos.x;
                }

                cellPos += frontDir;
            }

            var cellDataCurrent = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y);
            var downDataBack = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y - 1);
            var cellDataDirNext = room.myRoom.GetGroundTileAtCoords(cellPos.x + -1 * frontDir.x, cellPos.y + -1 * frontDir.y);
            var cellDataDirNextDown = room.myRoom.GetGroundTileAtCoords(cellPos.x + -1 * frontDir.x, cellPos.y - 1 + -1 * frontDir.y);
            
            if (cellDataCurrent != null && cellDataDirNext != null && cellDataDirNextDown != null && downDataBack != null 
                                        && !IsAnyGround(cellDataCurrent.type) && IsAnyGround(downDataBack.type) && !IsAnyGround(cellDataDirNext.type) && !IsAnyGround(cellDataDirNextDown.type))
            {
                Vector2 frontInCell = room.myRoom.CellToWorld(cellPos.x, cellPos.y, TextAnchor.LowerCenter);
                if (dir >= 0)
                {
                    return frontInCell.x >= backPos.x;
                }
                return frontInCell.x <= backPos.x;
            }
            // Reached only when the edge was not found directly behind. This widens the search by
            // one column in the backward direction.
            var cellDataDirNext2 = room.myRoom.GetGroundTileAtCoords(cellPos.x + -2 * frontDir.x, cellPos.y + -2 * frontDir.y);
            var cellDataDirNextDown2 = room.myRoom.GetGroundTileAtCoords(cellPos.x + -2 * frontDir.x, cellPos.y - 1 + -2 * frontDir.y);
            
            if (cellDataDirNext != null && cellDataDirNextDown != null && cellDataDirNext2 != null && cellDataDirNextDown2 != null 
                                        && !IsAnyGround(cellDataDirNext.type) && IsAnyGround(cellDataDirNextDown.type) && !IsAnyGround(cellDataDirNext2.type) && !IsAnyGround(cellDataDirNextDown2.type))
            {
                Vector2 frontInCell = room.myRoom.CellToWorld(cellPos.x-1, cellPos.y, TextAnchor.LowerCenter);
                if (dir >= 0)
                {
                    return frontInCell.x >= backPos.x;
                }
                return frontInCell.x <= backPos.x;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Counts solid and one-way ground but not temporary ground.
    /// HasWallOrCliffInProximityRealGround relies on this.
    /// </summary>
    public bool IsGroundOrOneWay(TileType type)
    {
        return (type & TileType.Ground) > 0 || (type & TileType.OneWay) > 0;
    }

    /// <summary>
    /// True when the two values share any flag. Bitwise AND is symmetric, so the argument order
    /// does not change the result.
    /// </summary>
    private bool IsTileType(TileType type, TileType toCheck)
    {
        return (type & toCheck) > 0;
    }
    
    /// <summary>
    /// The widest ground test: solid, one-way or temporary. Most cliff and corner patterns use it
    /// to decide whether a cell is empty.
    /// </summary>
    public bool IsAnyGround(TileType type)
    {
        return (type & TileType.Ground) > 0 || (type & TileType.OneWay) > 0 || (type & TileType.TemporaryGround) > 0;
    }
    
    public bool IsGround(TileType type)
    {
        return (type & TileType.Ground) > 0;
    }
    
    public bool IsDoor(TileType type)
    {
        return (type & TileType.Doors) > 0;
    }
    
    /// <summary>
    /// Counts both Obstacle and NoGroundTrigger. IsOccuped counts Obstacle only, and IsDamage
    /// counts NoGroundTrigger only.
    /// </summary>
    public bool IsObstacle(TileType type)
    {
        return (type & TileType.Obstacle) > 0 || (type & TileType.NoGroundTrigger) > 0;
    }
    
    /// <summary>
    /// Excludes one-way tiles, which the wall tests use so that a one-way platform never counts as
    /// a wall.
    /// </summary>
    public bool IsGroundOrTemporaryGround(TileType type)
    {
        return (type & TileType.Ground) > 0 || (type & TileType.TemporaryGround) > 0;
    }
    
    public bool IsOccuped(TileType type)
    {
        return (type & TileType.Obstacle) > 0;
    }
    

    /// <summary>
    /// Mixes two kinds of test: OneWay is matched as a flag, but None and Obstacle only as exact
    /// values. Obstacle combined with any other flag therefore fails.
    /// </summary>
    public bool IsNoneOrOneWay(TileType type)
    {
        return (type & TileType.OneWay) > 0 || type == TileType.None || type == TileType.Obstacle;
    }

    public bool IsDamage(TileType type)
    {
        return (type & TileType.NoGroundTrigger) > 0;
    }

    /// <summary>
    /// Runs only the plain corner pattern from the foot cell (0.1 above the bottom), using the
    /// caller's dir as the side sign. On success, goodCell is moved one column in the sprite
    /// direction and one row up; that shift is not scaled by dir. On failure goodCell is zero.
    /// </summary>
    public bool HasSimpleCornerTriggerInFront(out Vector2Int goodCell, int dir)
    {
        if (room.myRoom)
        {
            Vector3 footPos = move.GetControllerBottom(false) + Vector3.up * 0.1f;
            Vector2Int cellPos = room.myRoom.WorldToCell(footPos);
            goodCell = cellPos;
            bool goodCorner = false;
            goodCorner = CornerFromThisCell(cellPos, goodCorner, dir);
            if (goodCorner)
            {
                goodCell.x += (int) uturn.GetSpriteDirection();
                goodCell.y++;
                return true;
            }
        }

        goodCell = Vector2Int.zero;
        return false;
    }
    
    /// <summary>
    /// Sign 1 looks ahead of the facing direction. The current-cell flag is passed as false.
    /// </summary>
    public CornerTriggerHandler.CornerTriggerType HasCornerTriggerInFront(out Vector2Int goodCell)
    {
        return HasCornerTrigger(out goodCell, 1, false);
    }

    /// <summary>
    /// Sign -1 mirrors every corner pattern so they look behind the character.
    /// </summary>
    public CornerTriggerHandler.CornerTriggerType HasCornerTriggerInBack(out Vector2Int goodCell, bool checkCurrentCell = true)
    {
        return HasCornerTrigger(out goodCell, -1, checkCurrentCell);
    }
    
    /// <summary>
    /// Classifies the nearest corner by trying patterns in a fixed priority: stairway from the foot
    /// cell, plain corner from the foot cell, plain corner from the head cell, then a single-block
    /// corner from the foot cell. goodCell is the foot cell for every type found and zero when the
    /// result is Nothing. Each pattern receives false as its fallback, so a missing tile makes that
    /// pattern fail.
    /// </summary>
    private CornerTriggerHandler.CornerTriggerType HasCornerTrigger(out Vector2Int goodCell, int dir, bool checkCurrentCell = true)
    {
        CornerTriggerHandler.CornerTriggerType returnV = CornerTriggerHandler.CornerTriggerType.Nothing;
        if (room.myRoom)
        {
            Vector3 footPos = move.GetControllerBottom(false) + Vector3.up * 0.1f;
            Vector2Int cellPos = room.myRoom.WorldToCell(footPos);
            goodCell = cellPos;
            bool goodCorner = false;
            // A stairway can also satisfy the plain corner pattern, since the cell ahead is ground
            // with free cells above it. Testing the stairway first keeps such a shape from being
            // reported as NormalFromBelowCorner.
            if (StairwayCornerFromThisCell(cellPos, goodCorner, dir))
            {
                return CornerTriggerHandler.CornerTriggerType.StairWayCorner;
            }
            else if (CornerFromThisCell(cellPos, goodCorner, dir, checkCurrentCell))
            {
                return CornerTriggerHandler.CornerTriggerType.NormalFromBelowCorner;
            }
            else
            {
                // When nothing matches at foot level, the plain pattern is retried from the cell
                // 0.1 above the head. A hit there is a one-way corner if the head cell is one-way
                // and the head has reached 0.05 of that cell's height; otherwise it is UpTwoBlock.
                Vector2Int headPos = room.myRoom.WorldToCell(move.GetControllerTop(true) + Vector3.up * 0.1f);
                if (CornerFromThisCell(headPos, goodCorner, dir, checkCurrentCell))
                {
                    if (IsHeadHittingOneWay(0.05f))
                    {
                        return CornerTriggerHandler.CornerTriggerType.OneWayCorner;
                    }
                    else
                    {
                        return CornerTriggerHandler.CornerTriggerType.UpTwoBlock;
                    }
                }
                else if (LightCornerFromThisCell(cellPos, goodCorner, dir))
                {
                    return CornerTriggerHandler.CornerTriggerType.OneBlocCorner;
                }
            }
        }

        goodCell = Vector2Int.zero;
        return returnV;
    }

    /// <summary>
    /// Matches a step ahead. The cell one step ahead at this row must have any ground flag, while
    /// this cell, the cell two rows up, and the two cells above the one ahead must be free of solid
    /// or temporary ground; one-way tiles there do not block. sign flips which side counts as
    /// ahead. If any of the five tiles is missing, the passed-in good value is returned unchanged.
    /// </summary>
    private bool CornerFromThisCell(Vector2Int myCell, bool good, int sign = 1, bool checkCurrentCell = true)
    {
        int dir = sign * (int)uturn.GetSpriteDirection();
        var myCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y);
        var upCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y + 2);
        var upDirCellData = room.myRoom.GetGroundTileAtCoords(myCell.x + dir, myCell.y);
        var upDirUpCellData = room.myRoom.GetGroundTileAtCoords(myCell.x + dir, myCell.y + 1);
        var upDirUpUpCellData = room.myRoom.GetGroundTileAtCoords(myCell.x + dir, myCell.y + 2);
        if (myCellData != null && upCellData != null && upDirCellData != null && upDirUpCellData != null && upDirUpUpCellData != null)
        {
            // The checkCurrentCell term repeats the unconditional test on myCellData that follows
            // it, so this cell must be free whatever that flag is.
            good = !(checkCurrentCell && IsGroundOrTemporaryGround(myCellData.type)) && !IsGroundOrTemporaryGround(myCellData.type) && !IsGroundOrTemporaryGround(upCellData.type)
                && IsAnyGround(upDirCellData.type)
                   && !IsGroundOrTemporaryGround(upDirUpCellData.type) && !IsGroundOrTemporaryGround(upDirUpUpCellData.type);
        }

        return good;
    }
    
    /// <summary>
    /// Matches a single block ahead. There must be ground one step ahead and none two steps ahead.
    /// There must be no ground of any kind in this cell, in the two cells above the block, or two
    /// steps ahead at row +2. Missing tiles return good unchanged.
    /// </summary>
    private bool LightCornerFromThisCell(Vector2Int myCell, bool good, int sign = 1)
    {
        int dir = sign * (int)uturn.GetSpriteDirection();
        var myCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y);
        var upCellData = room.myRoom.GetGroundTileAtCoords(myCell.x + dir, myCell.y);
        var upCellData2 = room.myRoom.GetGroundTileAtCoords(myCell.x + 2 * dir, myCell.y);
        
        var upDirCellData = room.myRoom.GetGroundTileAtCoords(myCell.x + dir, myCell.y + 1);
        var upDirUpCellData = room.myRoom.GetGroundTileAtCoords(myCell.x + dir, myCell.y + 2);
        var upDirUpUpCellData = room.myRoom.GetGroundTileAtCoords(myCell.x + 2*dir, myCell.y + 2);
        if (myCellData != null && upCellData != null && upCellData2 != null && upDirCellData != null && upDirUpCellData != null && upDirUpUpCellData != null)
        {
            good = !IsAnyGround(myCellData.type) && IsAnyGround(upCellData.type)
                                                 && !IsAnyGround(upCellData2.type) && !IsAnyGround(upDirCellData.type) && !IsAnyGround(upDirUpCellData.type)
                   && !IsAnyGround(upDirUpUpCellData.type);
        }

        return good;
    }
    
    /// <summary>
    /// Matches two rising steps. Facing right from (0,0): ground at (1,0), (2,0) and (2,1); no
    /// ground at (0,0), (1,1), (1,2) and (2,2). The first step has two free cells above it and the
    /// second step has one. Missing tiles, other than the one at (2,1), return good unchanged.
    /// </summary>
    private bool StairwayCornerFromThisCell(Vector2Int myCell, bool good, int sign = 1)
    {
        int dir = sign * (int)uturn.GetSpriteDirection();
        var myCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y);
        var upCellData = room.myRoom.GetGroundTileAtCoords(myCell.x + dir, myCell.y);
        var upDirCellData = room.myRoom.GetGroundTileAtCoords(myCell.x + 2 * dir, myCell.y);
        var upDownDirCellData = room.myRoom.GetGroundTileAtCoords(myCell.x + dir, myCell.y + 1);
        var upDownDirUpCellData = room.myRoom.GetGroundTileAtCoords(myCell.x + dir, myCell.y + 2);
        var upDirDown = room.myRoom.GetGroundTileAtCoords(myCell.x + 2 * dir, myCell.y + 1);
        var upDirDownUp = room.myRoom.GetGroundTileAtCoords(myCell.x + 2 * dir, myCell.y + 2);
        if (myCellData != null && upCellData != null && upDirCellData != null && upDownDirCellData != null && upDownDirUpCellData != null && upDirDownUp != null)
        {
            good = !IsAnyGround(myCellData.type) && IsAnyGround(upCellData.type) && IsAnyGround(upDirCellData.type)
                && !IsAnyGround(upDownDirCellData.type) && !IsAnyGround(upDownDirUpCellData.type) && IsAnyGround(upDirDown.type) &&
                   !IsAnyGround(upDirDownUp.type);
        }

        return good;
    }

    /// <summary>
    /// True when this cell is exactly OneWay and the cell above has no ground. Missing tiles return
    /// good unchanged, and sign is not used.
    /// </summary>
    private bool OneBlocUpCornerFromThisCell(Vector2Int myCell, bool good, int sign = 1)
    {
        var myCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y);
        var upCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y + 1);
        if (myCellData != null && upCellData != null)
        {
            good = myCellData.type == TileType.OneWay && !IsAnyGround(upCellData.type);
        }

        return good;
    }
    
    /// <summary>
    /// Ground counts when the cell below myCell has any ground flag. With checkPosController, the
    /// bottom-front point must also be at or below myCell's yCellRatio height. This means the feet
    /// have come down far enough into the cell to be treated as landed.
    /// </summary>
    public bool HasGroundUnder(Vector2Int myCell, float yCellRatio = .5f, bool checkPosController = true)
    {
        if (room.myRoom)
        {
            var currentCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y - 1);
            if (currentCellData != null && IsAnyGround(currentCellData.type))
            {
                if (checkPosController)
                {
                    Vector3 footPos = move.GetControllerBottomFront(uturn, true);
                    var vector3 = room.myRoom.CellToWorld(myCell.x, myCell.y, .5f, yCellRatio);
                    return vector3.y >= footPos.y;
                }

                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Same as HasGroundUnder, except that a one-way tile below does not count, and the foot-height
    /// test is always applied.
    /// </summary>
    public bool HasGroundUnderNoOneWay(Vector2Int myCell, float yCellRatio = .5f)
    {
        if (room.myRoom)
        {
            var currentCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y - 1);
            if (currentCellData != null && IsGroundOrTemporaryGround(currentCellData.type))
            {
                Vector3 footPos = move.GetControllerBottomFront(uturn, true);
                var vector3 = room.myRoom.CellToWorld(myCell.x, myCell.y, .5f, yCellRatio);
                return vector3.y >= footPos.y;
            }
        }

        return false;
    }
    
    /// <summary>
    /// True when the cell directly above myCell has no ground and some cell 1 to distance rows
    /// below it has any ground flag. distance is a float, so the loop runs for whole i up to it:
    /// 2.5 checks rows -1 and -2. The cell above is read without a null test.
    /// </summary>
    public bool CheckGroundUnderWithDistance(Vector2Int myCell, float distance, float yCellRatio = .5f)
    {
        if (room.myRoom)
        {
            var currentCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y + 1);
            for (int i = 1; i <= distance; i++)
            {
                int dir = i;
                var newCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y - dir);
                if (newCellData != null && IsAnyGround(newCellData.type) && !IsAnyGround(currentCellData.type))
                {
                    return true;
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Same scan as CheckGroundUnderWithDistance, but returns how many rows below myCell the first
    /// ground cell lies, or -1 when none is found. Example: myCell (4,10), empty (4,11), ground
    /// first at (4,7) gives 3.
    /// </summary>
    public float GetDistanceFromGround(Vector2Int myCell, float distance, float yCellRatio = .5f)
    {
        if (room.myRoom)
        {
            var currentCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y + 1);
            for (int i = 1; i <= distance; i++)
            {
                int dir = i;
                var newCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y - dir);
                if (newCellData != null && IsAnyGround(newCellData.type) && !IsAnyGround(currentCellData.type))
                {
                    return dir;
                }
            }
        }

        return -1;
    }
    
    /// <summary>
    /// Walks up to 30 cells in the given direction and returns the offset of the first cell with
    /// any ground flag. It returns 0 when none is found; that value cannot be a hit, because the
    /// walk starts at offset 1.
    /// </summary>
    public float GetDistanceFromGround(Vector2Int myCell, Direction direction)
    {
        if (room.myRoom)
        {
            for (int i = 1; i <= 30; i++)
            {
                int dir = i;
                Magic.RoomEditor.TileData newCellData = null;
                switch (direction)
                {
                    case Direction.Up:
                        newCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y + dir);
                        break;
                    case Direction.Down:
                        newCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y - dir);
                        break;
                    case Direction.Left:
                        newCellData = room.myRoom.GetGroundTileAtCoords(myCell.x - dir, myCell.y);
                        break;
                    case Direction.Right:
                        newCellData = room.myRoom.GetGroundTileAtCoords(myCell.x + dir, myCell.y);
                        break;
                }
                if (newCellData != null && IsAnyGround(newCellData.type))
                {
                    return dir;
                }
            }
        }

        return 0;
    }
    
    /// <summary>
    /// Has two modes. If myCell is inside ground, it scans upward for the first non-ground cell and
    /// returns the center of the ground cell just below it, which is the top of the solid column.
    /// Otherwise it scans downward for the first ground cell and returns its center, provided the
    /// cell above myCell is not ground. Example: (4,10) and (4,11) ground with (4,12) empty returns
    /// the center of (4,11). With no match it returns (0,0), unless maxDistanceIfNoFound asks for
    /// the cell at the last offset tried.
    /// </summary>
    public Vector2 GetGroundCoordVectorUnder(Vector2Int myCell, float distance = 150, bool maxDistanceIfNoFound = false)
    {
        if (room.myRoom)
        {
            var currentCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y);
            int dir = 1;
            // myCell's own tile is read without a null test, so the cell must be inside the grid.
            if (IsAnyGround(currentCellData.type))
            {
                for (int i = 1; i <= distance; i++)
                {
                    dir = i;
                    var newCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y + dir);
                    if (newCellData != null && !IsAnyGround(newCellData.type))
                    {
                        return room.myRoom.CellToWorld(new Vector2Int(myCell.x, myCell.y + dir - 1), TextAnchor.MiddleCenter);
                    }
                }

                if (maxDistanceIfNoFound)
                {
                    return room.myRoom.CellToWorld(new Vector2Int(myCell.x, myCell.y + dir - 1), TextAnchor.MiddleCenter);
                }
            }
            else
            {
                var downCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y + 1);
                for (int i = 1; i <= distance; i++)
                {
                    dir = i;
                    var newCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y - dir);
                    if (newCellData != null && IsAnyGround(newCellData.type) && !IsAnyGround(downCellData.type))
                    {
                        return room.myRoom.CellToWorld(new Vector2Int(myCell.x, myCell.y - dir), TextAnchor.MiddleCenter);
                    }
                }
                
                if (maxDistanceIfNoFound)
                {
                    return room.myRoom.CellToWorld(new Vector2Int(myCell.x, myCell.y - dir), TextAnchor.MiddleCenter);
                }
            }
        }

        return new Vector2();
    }
    
    /// <summary>
    /// If myCell is inside ground, it first needs a non-ground cell above and then returns the
    /// center of the next ground cell above that, which is the next floor over the current block.
    /// Otherwise it returns the center of the first ground cell above. With no match it returns
    /// (0,0), or with maxDistanceIfNoFound the cell at the last offset tried.
    /// </summary>
    public Vector2 GetGroundCoordVectorAbove(Vector2Int myCell, float distance = 150, bool maxDistanceIfNoFound = false)
    {
        if (room.myRoom)
        {
            var currentCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y);
            int dir = 1;
            if (IsAnyGround(currentCellData.type))
            {
                Magic.RoomEditor.TileData lastCellData = null;
                for (int i = 1; i <= distance; i++)
                {
                    dir = i;
                    var newCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y + dir);
                    // lastCellData only marks that a gap has been seen. Ground cells before the
                    // first gap are skipped so the block myCell is in is not reported.
                    if (lastCellData == null && newCellData != null && !IsAnyGround(newCellData.type))
                    {
                        lastCellData = newCellData;
                    }
                    else if (newCellData != null && IsAnyGround(newCellData.type) && lastCellData != null)
                    {
                        return room.myRoom.CellToWorld(new Vector2Int(myCell.x, myCell.y + dir), TextAnchor.MiddleCenter);
                    }
                }
                
                if (maxDistanceIfNoFound)
                {
                    return room.myRoom.CellToWorld(new Vector2Int(myCell.x, myCell.y + dir), TextAnchor.MiddleCenter);
                }
            }
            else
            {
                for (int i = 1; i <= distance; i++)
                {
                    dir = i;
                    var newCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y + dir);
                    if (newCellData != null && IsAnyGround(newCellData.type))
                    {
                        return room.myRoom.CellToWorld(new Vector2Int(myCell.x, myCell.y + dir), TextAnchor.MiddleCenter);
                    }
                }
                
                if (maxDistanceIfNoFound)
                {
                    return room.myRoom.CellToWorld(new Vector2Int(myCell.x, myCell.y + dir), TextAnchor.MiddleCenter);
                }
            }
        }

        return new Vector2();
    }
    
    /// <summary>
    /// With countDirectUpper, ground directly above returns true at once. Without it, true needs
    /// the cell directly above to be free and some cell 1 to distance rows up to have ground.
    /// Example: ground only at y + 3 and distance 3 gives true either way; ground at y + 1 gives
    /// true only with countDirectUpper.
    /// </summary>
    public bool CheckGroundUpperWithDistance(Vector2Int myCell, float distance, bool countDirectUpper = false)
    {
        if (room.myRoom)
        {
            var directUpperData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y + 1);
            if (countDirectUpper && IsAnyGround(directUpperData.type))
            {
                return true;
            }
            for (int i = 1; i <= distance; i++)
            {
                int dir = i;
                var newCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y + dir);
                if (newCellData != null && IsAnyGround(newCellData.type))
                {
                    if (countDirectUpper || !IsAnyGround(directUpperData.type))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Walks 1 to distance cells in the given direction and reports the first hit. With anyGround
    /// false, only the solid Ground flag counts, so one-way and temporary ground are passed over.
    /// </summary>
    public bool CheckGroundWithDistance(Vector2Int myCell, float distance, Direction direction, bool anyGround = true)
    {
        if (room.myRoom)
        {
            for (int i = 1; i <= distance; i++)
            {
                int dir = i;
                Magic.RoomEditor.TileData newCellData = null;
                switch (direction)
                {
                    case Direction.Up:
                        newCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y + dir);
                        break;
                    case Direction.Down:
                        newCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y - dir);
                        break;
                    case Direction.Left:
                        newCellData = room.myRoom.GetGroundTileAtCoords(myCell.x - dir, myCell.y);
                        break;
                    case Direction.Right:
                        newCellData = room.myRoom.GetGroundTileAtCoords(myCell.x + dir, myCell.y);
                        break;
                }
                if (newCellData != null)
                {
                    if (anyGround && IsAnyGround(newCellData.type))
                    {
                        return true;
                    }
                    else if (!anyGround && IsGround(newCellData.type))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Walks up to 30 cells in the given direction, first until a ground cell is met and then until
    /// the first cell after it that is not ground, and returns that cell. Example: from (0,0) going
    /// Right with ground at (2,0) and (3,0) and empty (4,0), it returns (4,0). Missing tiles are
    /// skipped in both phases, and myCell is returned when no such cell is found.
    /// </summary>
    public Vector2Int FirstCellAfterWall(Vector2Int myCell, Direction direction, bool anyGround = true)
    {
        if (room.myRoom)
        {
            const int distance = 30;
            int i = 0;
            bool goWall = false;
            Vector2Int posToCheck = myCell;
            while (i < distance)
            {
                i++;
                int dir = i;
                    Magic.RoomEditor.TileData newCellData = null;
                    // posToCheck is rebuilt from myCell on every pass, so dir is the full distance
                    // from the start rather than an increment.
                    posToCheck = myCell;
                switch (direction)
                {
                    case Direction.Up:
                        posToCheck.y += dir;
                        newCellData = room.myRoom.GetGroundTileAtCoords(posToCheck);
                        break;
                    case Direction.Down:
                        posToCheck.y -= dir;
                        newCellData = room.myRoom.GetGroundTileAtCoords(posToCheck);
                        break;
                    case Direction.Left:
                        posToCheck.x -= dir;
                        newCellData = room.myRoom.GetGroundTileAtCoords(posToCheck);
                        break;
                    case Direction.Right:
                        posToCheck.x += dir;
                        newCellData = room.myRoom.GetGroundTileAtCoords(posToCheck);
                        break;
                }
                
                
                if (newCellData != null)
                {
                    if (!goWall)
                    {
                        if (anyGround && IsAnyGround(newCellData.type))
                        {
                            goWall = true;
                        }
                        else if (!anyGround && IsGround(newCellData.type))
                        {
                            goWall = true;
                        }
                    }
                    else if (anyGround && !IsAnyGround(newCellData.type))
                    {
                        return posToCheck;
                    }
                    else if (!anyGround && !IsGround(newCellData.type))
                    {
                        return posToCheck;
                    }
                }
            }
        }

        return myCell;
    }
    
    /// <summary>
    /// Takes the cell from the controller position but compares the foot height against it. The
    /// result is true when the feet are at or below the yCellRatio height of that cell, and
    /// cellYPos returns that height either way. It expects a room to be set.
    /// </summary>
    public bool IsUnderCurrentCellRatio(float yCellRatio, out float cellYPos)
    {
        Vector2 playerPos = move.GetPosition();
        var cell = room.myRoom.WorldToCell(playerPos);
        Vector3 footPos = move.GetControllerBottom(false);
        var vector3 = room.myRoom.CellToWorld(cell.x, cell.y, .5f, yCellRatio);
        cellYPos = vector3.y;
        return vector3.y >= footPos.y;
    }

    /// <summary>
    /// Uses the cell holding the controller position. It expects a room to be set.
    /// </summary>
    public bool HasGroundUnderSimple(bool CheckOccuped = true)
    {
        Vector2 playerPos = move.GetPosition();
        Vector2Int cell = room.myRoom.WorldToCell(playerPos);
        return HasGroundUnderSimple(cell, CheckOccuped);
    }
    
    public bool HasGroundUnderSimple(Vector2Int myCell, bool CheckOccuped = true)
    {
        TileType type;
        return HasGroundUnderSimple(myCell, out type, CheckOccuped);
    }
    
    /// <summary>
    /// Tests the cell below myCell for any ground flag or, with CheckOccuped, the Obstacle flag.
    /// type is that cell's type when the result is true and Ground whenever the result is false,
    /// even when a tile existed.
    /// </summary>
    public bool HasGroundUnderSimple(Vector2Int myCell, out TileType type, bool CheckOccuped = true)
    {
        if (room.myRoom)
        {
            var currentCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y - 1);
            if (currentCellData != null)
            {
                type = currentCellData.type;
                if (IsAnyGround(currentCellData.type) || (CheckOccuped && ((currentCellData.type) & TileType.Obstacle) > 0))
                {
                    return true;
                }
            }
        }

        type = TileType.Ground;
        return false;
    }
    
    /// <summary>
    /// Tests the cell at myCell plus the offset itself, not the cell below it.
    /// </summary>
    public bool HasGroundSimple(Vector2Int myCell, int offsetX, int offsetY, bool CheckOccuped = true)
    {
        if (room.myRoom)
        {
            var currentCellData = room.myRoom.GetGroundTileAtCoords(myCell.x + offsetX, myCell.y + offsetY);
            if (currentCellData != null)
            {
                if (IsAnyGround(currentCellData.type) || (CheckOccuped && ((currentCellData.type) & TileType.Obstacle) > 0))
                {
                    return true;
                }
            }
        }

        return false;
    }
    /// <summary>
    /// &amp;&amp; binds tighter than ||, so the test reads: any ground when alsoOneWay, or an
    /// obstacle when CheckOccuped, or solid or temporary ground when alsoOneWay is off.
    /// </summary>
    public bool HasGroundSimple(Vector2 pos, int offsetX, int offsetY, bool CheckOccuped = true, bool alsoOneWay = true)
    {
        if (room.myRoom)
        {
            Vector2Int myCell = room.myRoom.WorldToCell(pos);
            var currentCellData = room.myRoom.GetGroundTileAtCoords(myCell.x + offsetX, myCell.y + offsetY);
            if (currentCellData != null)
            {
                if (alsoOneWay && IsAnyGround(currentCellData.type) || (CheckOccuped && ((currentCellData.type) & TileType.Obstacle) > 0) ||
                    !alsoOneWay && IsGroundOrTemporaryGround(currentCellData.type))
                {
                    
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Checks below, then below-right, then below-left. A cell counts if it has any ground flag,
    /// the Obstacle flag when CheckOccuped is set, or an occupationGrid value of zero or more in
    /// the room's GridManager when checkOccupation is set. A missing tile ends the search with
    /// false, so a missing below-right tile also skips below-left.
    /// </summary>
    public bool HasGroundUnderLeftOrRightSimple(Vector2Int myCell, bool CheckOccuped = true, bool checkOccupation = true)
    {
        if (room.myRoom)
        {
            // The GridManager for this room is fetched even when checkOccupation is off; its
            // occupationGrid is only read when that flag is set.
            var gridManager = SingletonMagic<Magic.NanoSystem.GridManager>.singletonNoGet.GetGridCorrespondingToRoom(room.myRoom);
            var downCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y - 1);
            if (downCellData != null)
            {
                if (IsAnyGround(downCellData.type) || (CheckOccuped && ((downCellData.type) & TileType.Obstacle) > 0
                                                                    || (checkOccupation && gridManager.occupationGrid.Get(myCell.x, myCell.y - 1) >= 0)))
                {
                    return true;
                }
                downCellData = room.myRoom.GetGroundTileAtCoords(myCell.x + 1, myCell.y - 1);
                if (downCellData != null)
                {
                    if (IsAnyGround(downCellData.type) || (CheckOccuped && ((downCellData.type) & TileType.Obstacle) > 0
                                                                        || (checkOccupation && gridManager.occupationGrid.Get(myCell.x + 1, myCell.y - 1) >= 0)))
                    {
                        return true;
                    }

                    downCellData = room.myRoom.GetGroundTileAtCoords(myCell.x - 1, myCell.y - 1);
                    if (downCellData != null)
                    {
                        if (IsAnyGround(downCellData.type) || (CheckOccuped && ((downCellData.type) & TileType.Obstacle) > 0
                                                                            || (checkOccupation && gridManager.occupationGrid.Get(myCell.x - 1, myCell.y - 1) >= 0)))
                        {
                            return true;
                        }
                        return false;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Tests myCell itself, not the cell under it, for any ground flag or, with CheckOccuped, an
    /// obstacle.
    /// </summary>
    public bool IsOnGround(Vector2Int myCell, bool CheckOccuped = true)
    {
        if (room.myRoom)
        {
            var currentCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y);
            if (currentCellData != null)
            {
                if (IsAnyGround(currentCellData.type) || (CheckOccuped && ((currentCellData.type) & TileType.Obstacle) > 0))
                {
                    return true;
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Uses the cell holding the bottom-front point. An obstacle there does not count.
    /// </summary>
    public bool IsOnGround()
    {
        if (room.myRoom)
        {
            Vector2 footPos = move.GetControllerBottomFront(uturn, true);
            Vector2Int cellPos = room.myRoom.WorldToCell(footPos);
            var currentCellData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y);
            if (currentCellData != null && IsAnyGround(currentCellData.type))
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// True when the cell shares any flag with type, so a combined mask matches a cell with any one
    /// of its flags.
    /// </summary>
    public bool CheckCell(Vector2Int myCell, TileType type)
    {
        if (room.myRoom)
        {
            var CellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y);
            if (CellData != null)
            {
                if ((CellData.type & type) > 0)
                {
                    return true;
                }
            }
        }

        return false;
    }
    
    public bool CheckCell(Vector2Int myCell)
    {
        if (room.myRoom)
        {
            var currentCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y);
            if (currentCellData != null)
            {
                if (IsAnyGround(currentCellData.type))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// With checkDir, offset.x is mirrored by the facing sign, so (1,0) means one cell ahead in
    /// either facing; offset.y is never mirrored. Mathf.Sign returns 1 for zero, so a zero
    /// direction keeps the offset as given.
    /// </summary>
    public bool CheckCellWithOffset(Vector2Int myCell, Vector2Int offset, TileType type, bool checkDir)
    {
        if (room.myRoom)
        {
            Magic.RoomEditor.TileData currentCellData = null;
            if (checkDir)
            {
                var dir = Mathf.Sign(uturn.GetSpriteDirection());
                currentCellData = room.myRoom.GetGroundTileAtCoords(myCell.x + (int) dir * offset.x, myCell.y + offset.y);
            }
            else
            {
                currentCellData = room.myRoom.GetGroundTileAtCoords(myCell.x + offset.x, myCell.y + offset.y);
            }
            if (currentCellData != null)
            {
                return (currentCellData.type & type) > 0;
            }
        }

        return false;
    }
    public bool CheckCellWithOffset(Vector2Int myCell, Vector2Int offset, bool checkDir)
    {
        if (room.myRoom)
        {
            Magic.RoomEditor.TileData currentCellData = null;
            if (checkDir)
            {
                var dir = Mathf.Sign(uturn.GetSpriteDirection());
                currentCellData = room.myRoom.GetGroundTileAtCoords(myCell.x + (int) dir * offset.x, myCell.y + offset.y);
            }
            else
            {
                currentCellData = room.myRoom.GetGroundTileAtCoords(myCell.x + offset.x, myCell.y + offset.y);
            }
            if (currentCellData != null)
            {
                return IsAnyGround(currentCellData.type);
            }
        }

        return false;
    }
    
    /// <summary>
    /// Starts from the bottom-back cell and tests for any ground. It expects a room to be set.
    /// </summary>
    public bool CheckCellWithOffset(Vector2Int offset, bool checkDir)
    {
        Vector2 backPos = move.GetControllerBottomBack(uturn, true);
        Vector2Int cellPos = room.myRoom.WorldToCell(backPos);
        return CheckCellWithOffset(cellPos, offset, checkDir);
    }
    
    /// <summary>
    /// Starts from the bottom-back cell and tests against the given flags. It expects a room to be
    /// set.
    /// </summary>
    public bool CheckCellWithOffset(Vector2Int offset, TileType type, bool checkDir)
    {
        Vector2 backPos = move.GetControllerBottomBack(uturn, true);
        Vector2Int cellPos = room.myRoom.WorldToCell(backPos);
        return CheckCellWithOffset(cellPos, offset, type, checkDir);
    }

    public bool IsOnTemporaryGround(Vector2Int myCell)
    {
        if (room.myRoom)
        {
            var currentCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y);
            if (currentCellData != null)
            {
                if ((currentCellData.type & TileType.TemporaryGround) > 0)
                {
                    return true;
                }
            }
        }

        return false;
    }
    /// <summary>
    /// Counts temporary ground or an obstacle, but not solid or one-way ground.
    /// </summary>
    public bool IsOnTemporaryGroundOrOccuped(Vector2Int myCell)
    {
        if (room.myRoom)
        {
            var currentCellData = room.myRoom.GetGroundTileAtCoords(myCell.x, myCell.y);
            if (currentCellData != null)
            {
                if ((currentCellData.type & TileType.TemporaryGround) > 0 || (currentCellData.type & TileType.Obstacle) > 0)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the CellToWorld point at fractions .5 and 0 of the cell one column ahead and one row
    /// above from; back flips the column. Example: from (3,5) facing right gives that point of
    /// (4,6).
    /// </summary>
    public Vector2 CornerTriggerTarget(Vector2Int from, bool back = false)
    {
        if (room.myRoom)
        {
            Vector2Int currentCell = from;
            int dir = (int)uturn.GetSpriteDirection();
            if (back)
            {
                dir *= -1;
            }
            return room.myRoom.CellToWorld(currentCell.x + dir, currentCell.y + 1, .5f, 0f);
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Stays in the same column: the target is the cell directly above from, at fractions .5 and 0.
    /// </summary>
    public Vector2 CornerTriggerTargetOneWay(Vector2Int from)
    {
        if (room.myRoom)
        {
            Vector2Int currentCell = from;
            return room.myRoom.CellToWorld(currentCell.x, currentCell.y + 1, .5f, 0f);
        }
        return Vector2.zero;
    }
    
    /// <summary>
    /// Starts from the cell 0.1 above the head and aims one column ahead (or behind) and one row
    /// up, at fractions .5 and .25.
    /// </summary>
    public Vector2 CornerTriggerUpTarget(bool back = false)
    {
        if (room.myRoom)
        {
            Vector2Int currentCell = room.myRoom.WorldToCell(move.GetControllerTop(true) + Vector3.up * 0.1f);
            int dir = (int)uturn.GetSpriteDirection();
            if (back)
            {
                dir *= -1;
            }
            return room.myRoom.CellToWorld(currentCell.x + dir, currentCell.y + 1, .5f, .25f);
        }
        return Vector2.zero;
    }
    

    /// <summary>
    /// Aims two columns ahead in the same row. The x fraction is 0.2 facing right and 0.8 facing
    /// left, so the point sits near the side of that cell facing the character.
    /// </summary>
    public Vector2 CornerTriggerLightTarget()
    {
        if (room.myRoom)
        {
            Vector2Int currentCell = room.myRoom.WorldToCell(move.GetPosition() + Vector3.up * 0.1f);
            int dir = (int)uturn.GetSpriteDirection();
            return room.myRoom.CellToWorld(currentCell.x + 2*dir, currentCell.y, dir > 0 ? 0.2f : 0.8f, .25f);
        }
        return Vector2.zero;
    }

    /// <summary>
    /// offset shifts the starting cell before the target is taken one column behind it and one row
    /// up.
    /// </summary>
    public Vector2 CornerTriggerBackTarget(Vector2Int offset = new Vector2Int())
    {
        if (room.myRoom)
        {
            Vector2Int currentCell = room.myRoom.WorldToCell(move.GetPosition());
            int dir = (int) uturn.GetSpriteDirection();

            currentCell += offset;
            
            return room.myRoom.CellToWorld(currentCell.x - dir, currentCell.y + 1, .5f, .25f);
        }

        return Vector2.zero;
    }

    /// <summary>
    /// Climbs at least one row from the head cell and keeps going while the row is one-way, so it
    /// lands on the first non-one-way row above. Example: head cell (5,10), one-way (5,11),
    /// non-one-way (5,12) gives row 12. x stays at the foot x, and y is that row's point at
    /// fractions 0 and .3 plus yOffset. Tiles on the way are read without a null test.
    /// </summary>
    public Vector2 PassOneWayTarget(float yOffset = .25f)
    {
        if (room.myRoom)
        {
            Vector2Int currentCell = room.myRoom.WorldToCell(move.GetControllerTop(true));
            
            do
            {
                currentCell.y += 1;
            } while ((room.myRoom.GetGroundTileAtCoords(currentCell.x, currentCell.y).type & TileType.OneWay) > 0);

            Vector2 finalPos = new Vector2(move.GetControllerBottom(false).x, 0);
            finalPos.y = room.myRoom.CellToWorld(currentCell.x, currentCell.y, 0, .3f).y;
            finalPos.y += yOffset;
            return finalPos;
        }
        return Vector2.zero;
    }

    public bool IsInsideOneWay()
    {
        if (room.myRoom)
        {
            Vector2Int currentCell = room.myRoom.WorldToCell(move.GetControllerBottom(false));
            Magic.RoomEditor.TileData tileData = room.myRoom.GetGroundTileAtCoords(currentCell.x, currentCell.y);
            if (tileData != null && (tileData.type & TileType.OneWay) > 0)
            {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// The foot cell is checked first and the head cell second, so a damage tile at either end of
    /// the body counts.
    /// </summary>
    public bool IsInsideDamageTrigger()
    {
        if (room.myRoom)
        {
            Vector2Int footCell = room.myRoom.WorldToCell(move.GetControllerBottom(false));
            Magic.RoomEditor.TileData footTileData = room.myRoom.GetGroundTileAtCoords(footCell.x, footCell.y);
            if (footTileData != null &&
                (footTileData.type & TileType.NoGroundTrigger) != 0)
            {
                return true;
            }
            Vector2Int topCell = room.myRoom.WorldToCell(move.GetControllerTop(true));
            Magic.RoomEditor.TileData topTileData = room.myRoom.GetGroundTileAtCoords(topCell.x, topCell.y);
            if (topTileData != null && (topTileData.type & TileType.NoGroundTrigger) != 0)
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Only the foot cell is checked. One-way tiles do not count as being inside ground.
    /// </summary>
    public bool IsInsideGround()
    {
        if (room.myRoom)
        {
            Vector2Int footCell = room.myRoom.WorldToCell(move.GetControllerBottom(false));
            Magic.RoomEditor.TileData footTileData = room.myRoom.GetGroundTileAtCoords(footCell.x, footCell.y);
            
            if (footTileData != null && ((footTileData.type & TileType.Ground) > 0 || (footTileData.type & TileType.TemporaryGround) > 0))
            {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Unlike PassOneWayTarget, this uses a while loop, so it stays on the head cell when that cell
    /// is not one-way. x comes from the left-bottom or right-bottom point, and y from the row's .2
    /// height.
    /// </summary>
    public Vector2 PassOneWayTargetExtremity(bool leftSide) 
    {
        if (room.myRoom)
        {
            Vector2Int currentCell = room.myRoom.WorldToCell(move.GetControllerTop(true));
            while ((room.myRoom.GetGroundTileAtCoords(currentCell.x, currentCell.y).type & TileType.OneWay) > 0)
            {
                currentCell.y += 1;
            }

            Vector2 finalPos = new Vector2(leftSide ? move.GetControllerLeftBottom(true).x : move.GetControllerRightBottom().x, 0);
            finalPos.y = room.myRoom.CellToWorld(currentCell.x, currentCell.y, 0, .2f).y;
            return finalPos;
        }
        return Vector2.zero;
    }

    /// <summary>
    /// onlyRealGround selects the scan that ignores temporary ground.
    /// </summary>
    public bool HasWallOrCliffInFront(int range, out Vector2 wallCliffPosition, bool onlyRealGround)
    {
        if (onlyRealGround)
        {
            return HasWallOrCliffInProximityRealGround(true, range, out wallCliffPosition);
        }
        return HasWallOrCliffInProximity(true, range, out wallCliffPosition);
    }
    
    public bool HasWallOrCliffInBack(int range, out Vector2 wallCliffPosition, bool onlyRealGround)
    {
        if (onlyRealGround)
        {
            return HasWallOrCliffInProximityRealGround(false, range, out wallCliffPosition);
        }
        return HasWallOrCliffInProximity(false, range, out wallCliffPosition);
    }
    
    
    /// <summary>
    /// Requires the character to be standing: the pivot cell has no ground and the cell below it
    /// does. It then scans range columns starting with its own, in the chosen direction. The first
    /// column that has solid or temporary ground at the pivot row (a wall) or no ground below it (a
    /// cliff) is reported as found. It expects a room and in-grid tiles at the pivot.
    /// </summary>
    private bool HasWallOrCliffInProximity(bool front, int range, out Vector2 wallCliffPosition)
    {
        wallCliffPosition = Vector2.zero;
        Vector3 pivotPos = move.GetControllerBottom(false);
        Vector2Int cellPos = room.myRoom.WorldToCell(pivotPos);
        // front multiplies the sprite direction by +1 and back by -1, so back scans the opposite
        // way from the facing.
        var dir = (front ? 1 : -1) * uturn.GetSpriteDirection();
        var currentCellData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y);
        var downCellData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y - 1);
        if (!IsAnyGround(currentCellData.type) && IsAnyGround(downCellData.type))
        {
            for (int i = 0; i < range; i++)
            {
                Vector2Int CheckCellPosUp = new Vector2Int(cellPos.x + i * (int)dir, cellPos.y);
                Vector2Int CheckCellPosDown = new Vector2Int(cellPos.x + i * (int)dir, cellPos.y-1);
                var cellDataUp =
                    room.myRoom.GetGroundTileAtCoords(CheckCellPosUp.x, CheckCellPosUp.y);
                var cellDataDown =
                    room.myRoom.GetGroundTileAtCoords(CheckCellPosDown.x, CheckCellPosDown.y);
                if (currentCellData != null && cellDataUp != null && cellDataDown != null && downCellData != null)
                {
                    if (IsGroundOrTemporaryGround(cellDataUp.type) || !IsAnyGround(cellDataDown.type))
                    {
                        // A wall takes precedence over a cliff when a column is both. The returned
                        // point is the bottom corner of the blocking cell on the side facing the
                        // character.
                        if (IsGroundOrTemporaryGround(cellDataUp.type))
                        {
                            // dir == 1 is an exact float comparison; any other direction value
                            // selects LowerRight.
                            wallCliffPosition = room.myRoom.CellToWorld(CheckCellPosUp.x, CheckCellPosUp.y, dir == 1 ? TextAnchor.LowerLeft : TextAnchor.LowerRight);
                        }
                        else if (!IsAnyGround(cellDataDown.type))
                        {
                            wallCliffPosition = room.myRoom.CellToWorld(CheckCellPosDown.x, CheckCellPosDown.y, dir == 1 ? TextAnchor.LowerLeft : TextAnchor.LowerRight);
                        }
                        return true;
                    }
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Same scan as HasWallOrCliffInProximity, but classifies with IsGroundOrOneWay. Temporary
    /// ground is therefore neither a floor nor a wall, while one-way tiles count as both.
    /// </summary>
    private bool HasWallOrCliffInProximityRealGround(bool front, int range, out Vector2 wallCliffPosition)
    {
        wallCliffPosition = Vector2.zero;
        Vector3 pivotPos = move.GetControllerBottom(false);
        Vector2Int cellPos = room.myRoom.WorldToCell(pivotPos);
        var dir = (front ? 1 : -1) * uturn.GetSpriteDirection();
        var currentCellData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y);
        var downCellData = room.myRoom.GetGroundTileAtCoords(cellPos.x, cellPos.y - 1);
        if (!IsGroundOrOneWay(currentCellData.type) && IsGroundOrOneWay(downCellData.type))
        {
            for (int i = 0; i < range; i++)
            {
                Vector2Int CheckCellPosUp = new Vector2Int(cellPos.x + i * (int)dir, cellPos.y);
                Vector2Int CheckCellPosDown = new Vector2Int(cellPos.x + i * (int)dir, cellPos.y-1);
                var cellDataUp =
                    room.myRoom.GetGroundTileAtCoords(CheckCellPosUp.x, CheckCellPosUp.y);
                var cellDataDown =
                    room.myRoom.GetGroundTileAtCoords(CheckCellPosDown.x, CheckCellPosDown.y);
                if (currentCellData != null && cellDataUp != null && cellDataDown != null && downCellData != null)
                {
                    if (IsGroundOrOneWay(cellDataUp.type) || !IsGroundOrOneWay(cellDataDown.type))
                    {
                        if (IsGroundOrOneWay(cellDataUp.type))
                        {
                            wallCliffPosition = room.myRoom.CellToWorld(CheckCellPosUp.x, CheckCellPosUp.y, dir == 1 ? TextAnchor.LowerLeft : TextAnchor.LowerRight);
                        }
                        else if (!IsGroundOrOneWay(cellDataDown.type))
                        {
                            wallCliffPosition = room.myRoom.CellToWorld(CheckCellPosDown.x, CheckCellPosDown.y, dir == 1 ? TextAnchor.LowerLeft : TextAnchor.LowerRight);
                        }
                        return true;
                    }
                }
            }
        }

        return false;
    }
    
    
    /// <summary>
    /// Walks the cells GridHelper.GetStraightPathOnGrid returns between the two points, in list
    /// order, and stops at the first match. The equality test catches an exact match that the AND
    /// misses when tileTypes has no bits set. It expects a room and in-grid tiles along the path.
    /// </summary>
    public bool HasTileTypesBetweenTwoPoint(Vector2 pos1, Vector2 pos2, TileType tileTypes)
    {
        Vector2Int posCell1 = room.myRoom.WorldToCell(pos1);
        Vector2Int posCell2 = room.myRoom.WorldToCell(pos2);
        List<Vector2Int> stairCells = GridHelper.GetStraightPathOnGrid(posCell1, posCell2);
        Magic.RoomEditor.TileData tileData;
        for (int i = 0; i < stairCells.Count; i++)
        {
            tileData = room.myRoom.GetGroundTileAtCoords(stairCells[i].x, stairCells[i].y);
            if ((tileTypes & tileData.type) != 0 || tileTypes == tileData.type)
                return true;
        }

        return false;
    }
    
    /// <summary>
    /// Walks the straight cell path in order and stops at the first blocking cell. checkOneWay
    /// widens the blockers to any ground, otherwise checkTemporaryGround widens them to temporary
    /// ground, and otherwise only solid Ground blocks. When canGoThroughDamage is off, a damage
    /// cell returns false before the blocking test, even if it is also ground.
    /// </summary>
    public bool HasGroundOrWallBetweenTwoPoint(Vector2 pos1, Vector2 pos2, out Vector2 firstGroundPos, bool checkOneWay = false, bool checkTemporaryGround = false, bool canGoThroughDamage = true)
    {
        Vector2Int posCell1 = room.myRoom.WorldToCell(pos1);
        Vector2Int posCell2 = room.myRoom.WorldToCell(pos2);
        List<Vector2Int> stairCells = GridHelper.GetStraightPathOnGrid(posCell1, posCell2);
        Magic.RoomEditor.TileData tileData;
        for (int i = 0; i < stairCells.Count; i++)
        {
            tileData = room.myRoom.GetGroundTileAtCoords(stairCells[i].x, stairCells[i].y);
            // firstGroundPos is refreshed on every cell, so an early return leaves it at the
            // center of the cell that ended the walk. A walk that finds nothing resets it to zero.
            firstGroundPos = room.myRoom.CellToWorld(stairCells[i].x, stairCells[i].y, TextAnchor.MiddleCenter);
            if (!canGoThroughDamage && IsDamage(tileData.type))
            {
                return false;
            }
            if (checkOneWay)
            {
                if (IsAnyGround(tileData.type))
                    return true;
            }
            else if (checkTemporaryGround)
            {
                if (IsGroundOrTemporaryGround(tileData.type))
                    return true;
            }
            else if (IsGround(tileData.type))
                return true;
        }
        firstGroundPos = Vector2.zero;
        return false;
    }
    /// <summary>
    /// Same walk as the overload above, without reporting a position. checkDoor adds door cells as
    /// blockers, tested only after the ground test for the same cell has not already returned.
    /// </summary>
    public bool HasGroundOrWallBetweenTwoPoint(Vector2 pos1, Vector2 pos2, bool checkOneWay = false, bool checkTemporaryGround = false, bool canGoThroughDamage = true, bool checkDoor = false)
    {
        Vector2Int posCell1 = room.myRoom.WorldToCell(pos1);
        Vector2Int posCell2 = room.myRoom.WorldToCell(pos2);
        List<Vector2Int> stairCells = GridHelper.GetStraightPathOnGrid(posCell1, posCell2);
        Magic.RoomEditor.TileData tileData;
        for (int i = 0; i < stairCells.Count; i++)
        {
            tileData = room.myRoom.GetGroundTileAtCoords(stairCells[i].x, stairCells[i].y);
            if (!canGoThroughDamage && IsDamage(tileData.type))
            {
                return false;
            }
            if (checkOneWay)
            {
                if (IsAnyGround(tileData.type))
                    return true;
            }
            else if (checkTemporaryGround)
            {
                if (IsGroundOrTemporaryGround(tileData.type))
                    return true;
            }
            else if (IsGround(tileData.type))
                return true;
            if (checkDoor && IsDoor(tileData.type))
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Walks the straight cell path and returns true, with the cell's center in firstPos, when a
    /// cell shares a flag with tileTypeToCheck before any blocking ground is met. The target test
    /// comes first, so a cell that is both target and ground still returns true. Blocking follows
    /// the same checkOneWay, then checkTemporaryGround, then Ground precedence, and firstPos stays
    /// zero on a false result.
    /// </summary>
    public bool HasTileBeforeGroundBetweenTwoPoint(Vector2 pos1, Vector2 pos2, out Vector2 firstPos, TileType tileTypeToCheck, bool checkOneWay = false, bool checkTemporaryGround = false)
    {
        Vector2Int posCell1 = room.myRoom.WorldToCell(pos1);
        Vector2Int posCell2 = room.myRoom.WorldToCell(pos2);
        List<Vector2Int> stairCells = GridHelper.GetStraightPathOnGrid(posCell1, posCell2);
        Magic.RoomEditor.TileData tileData;
        firstPos = Vector2.zero;
        for (int i = 0; i < stairCells.Count; i++)
        {
            tileData = room.myRoom.GetGroundTileAtCoords(stairCells[i].x, stairCells[i].y);
            if (IsTileType(tileTypeToCheck, tileData.type))
            {
                firstPos = room.myRoom.CellToWorld(stairCells[i].x, stairCells[i].y, TextAnchor.MiddleCenter);
                return true;
            }
            else if (checkOneWay)
            {
                if (IsAnyGround(tileData.type))
                    return false;
            }
            else if (checkTemporaryGround)
            {
                if (IsGroundOrTemporaryGround(tileData.type))
                    return false;
            }
            else if (IsGround(tileData.type))
                return false;
        }
        return false;
    }
    /// <summary>
    /// Resolves any link left unset from the controller's children. If no RoomChangeDetector exists
    /// there, one is added to this object and controller.GetAllMagicBehaviours is called after the
    /// component exists.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        if (move == null)
        {
            move = controller.GetComponentInChildren<BaseControllerMovement>();
        }
        if (uturn == null)
        {
            uturn = controller.GetComponentInChildren<UturnHandler>();
        }
        if (room == null)
        {
            room = controller.GetComponentInChildren<RoomChangeDetector>();
            if (room == null)
            {
                room = gameObject.AddComponent<RoomChangeDetector>();
                controller.GetAllMagicBehaviours();
            }
        }
    }

    /// <summary>
    /// Axis-aligned step choices for the directional scans: Up adds to y, Down subtracts from y,
    /// Left subtracts from x and Right adds to x.
    /// </summary>
    public enum Direction
    {
        Up,
        Down,
        Left,
        Right
    }
}
