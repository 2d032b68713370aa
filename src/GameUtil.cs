/*
 * Static rules for the block board, which is BlockCountX by BlockCountY (10 by 11) cells. Most
 * methods read shared game state through GameLogic.Singleton.PlayingStageData and GlobalVars
 * instead of taking it as arguments. The methods decide what a block counts as when collected,
 * whether the hammer or rainbow item may act on a cell, whether the stage is won or out of steps,
 * and whether a tutorial should run. InitMultiColor walks the power-down grid and hands each
 * MultiColor cell that has no fixed entry to InitMultiBlock, which assigns that cell up to three
 * distinct colors.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GameUtil
{

    /// <summary>
    /// Values start at 1 rather than 0, and Max is an alias of Hat, not a separate entry.
    /// </summary>
    public enum TRandboxType
    {
        Normal = 1,
        Bomb = 2,
        XBomb = 3,
        SquareBomb = 4,
        LineBomb = 5,
        EatAColor = 6,
        Stone1 = 7,
        Stone2 = 8,
        Stone3 = 9,
        Stone4 = 10,
        Stone5 = 11,
        Stone6 = 12,
        Nut1 = 13,
        Nut2 = 14,
        Nut3 = 15,
        Nut4 = 16,
        Nut5 = 17,
        Nut6 = 18,
        Cage1 = 19,
        Cage2 = 20,
        TimeBomb = 21,
        Flower = 22,
        Mushroom = 23,
        Chocolate1 = 24,
        Chocolate2 = 25,
        Hat = 26,
        Max = Hat
    };

    public static readonly int TotalColorCount = 6;
    public static readonly int BlockCountX = 10;
    public static readonly int BlockCountY = 11;
    public static float BlockWidth = 1;
    public static float BlockHeight = 1;
    public static float BlockWidth9 = 1;
    public static float BlockHeight9 = 1;
    public static float BlockWidth10 = 1;
    public static float BlockHeight10 = 1;

    /// <summary>
    /// This is a subset of the enum: Stone5, Stone6, Nut3 to Nut6 and Hat are not listed.
    /// </summary>
    public static TRandboxType[] AvailableRandBoxType = new TRandboxType[] { TRandboxType.Normal , 
                                                                             TRandboxType.Bomb       ,
                                                                             TRandboxType.XBomb      ,
                                                                             TRandboxType.SquareBomb ,
                                                                             TRandboxType.LineBomb   ,
                                                                             TRandboxType.EatAColor  ,
                                                                             TRandboxType.Stone1     ,
                                                                             TRandboxType.Stone2     ,
                                                                             TRandboxType.Stone3     ,
                                                                             TRandboxType.Stone4     ,
                                                                             TRandboxType.Nut1       ,
                                                                             TRandboxType.Nut2       ,
                                                                             TRandboxType.Cage1      ,
                                                                             TRandboxType.Cage2      ,
                                                                             TRandboxType.TimeBomb   ,
                                                                             TRandboxType.Flower ,
                                                                             TRandboxType.Mushroom ,
                                                                             TRandboxType.Chocolate1 ,
                                                                             TRandboxType.Chocolate2 };
    # region Method

    /// <summary>
    /// A colorless block is classified by its special type, and any unlisted special gives None. A
    /// colored block keeps its color unless it is a Rune, which is shifted into a separate range,
    /// or a RandomItemBox, which is never collected.
    /// </summary>
    public static TBlockColor FindCollectColor(CapBlock block)
    {
        if (block.color == TBlockColor.None)
        {
            if (block.special == TSpecialBlock.Bomb)
            {
                return TBlockColor.Bomb;
            }
            else if (block.special == TSpecialBlock.SquareBomb)
            {
                return TBlockColor.SquareBomb;
            }
            else if (block.special == TSpecialBlock.EatAColor)
            {
                return TBlockColor.ColorBomb;
            }
            else if (block.special == TSpecialBlock.EatLineDir0 ||
                     block.special == TSpecialBlock.EatLineDir1)
            {
                return TBlockColor.LineBomb;
            }
            else if (block.special == TSpecialBlock.WenXiang)
            {
                return TBlockColor.WenXiang;
            }
            else if (block.special == TSpecialBlock.Nut)
            {
                return TBlockColor.Nut;
            }
            else if (block.special == TSpecialBlock.XBomb)
            {
                return TBlockColor.XBomb;
            }
            else if (block.special == TSpecialBlock.Gift)
            {
                return TBlockColor.Gift;
            }
            return TBlockColor.None;
        }
        else
        {
            if (block.special == TSpecialBlock.Rune)
            {
                // Adds Nut's integer value to the color's integer, so each rune color gets its own
                // value distinct from the plain color.
                return (TBlockColor)(block.color.ToInt() + TBlockColor.Nut.ToInt());
            }
            else if (block.special == TSpecialBlock.RandomItemBox)  // RandomItemBox no collect
            {
                return TBlockColor.None;
            }
        }
        return block.color;
    }

    /// <summary>
    /// Checks run in order, and the first match decides. Any block whose color value is below 7 and
    /// that is not a Gift qualifies at once. A Gift is refused before the power-down layer is
    /// looked at. An empty cell (null block) goes straight on to the power-down checks.
    /// </summary>
    public static bool CanHammerEat(Position pos)
    {
        CapBlock block = GameLogic.Singleton.GetBlock(pos);

        if (block != null &&
            block.color.ToInt() < 7 &&
            block.special != TSpecialBlock.Gift) { return true; }

        // This must come before the power-down checks, or a Gift sitting on an eatable power-down
        // would pass.
        if (block != null && block.special == TSpecialBlock.Gift) { return false; }  // Lock Gift Role with Hammer

        PowerDownEnum power = GameLogic.Singleton.PlayingStageData.GetPowerDown(pos.x, pos.y);

        if (power == PowerDownEnum.Cream1) { return true; }

        if (power == PowerDownEnum.Chocolate1 || power == PowerDownEnum.Chocolate2) { return true; }

        // Relies on DirtBlock1 to DirtBlock6 having consecutive enum values.
        if (power.ToInt() >= PowerDownEnum.DirtBlock1.ToInt() &&
            power.ToInt() <= PowerDownEnum.DirtBlock6.ToInt()) { return true; }

        if (power == PowerDownEnum.BigBlock) { return true; }

        if (power == PowerDownEnum.Flower) { return true; }

        // Raw power-down values 10 to 15 inclusive also qualify.
        if (power.ToInt() <= 15 && power.ToInt() >= 10) { return true; }

        if (power == PowerDownEnum.MultiColor) { return true; }

        return false;
    }

    /// <summary>
    /// Refuses only when the block is EatAColor, and the block is read without a null check.
    /// </summary>
    public static bool CanRainbowItemUse(Position pos)
    {
        CapBlock block = GameLogic.Singleton.GetBlock(pos);

        if (block.special == TSpecialBlock.EatAColor)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Valid cells are x 0 to 9 and y 0 to 10; anything else, including negatives, is off the
    /// board.
    /// </summary>
    public static bool CheckPosAvailable(Position p)
    {
        if (p.x < 0 || p.x >= BlockCountX
            || p.y < 0 || p.y >= BlockCountY)
        {
            return false;
        }
        return true;
    }


    public static bool IsStageFinish()
    {
        // A pending stage jump counts as finished before the stage type is even read.
        if (GlobalVars.JumpStageNow)
        {
            return true;
        }
        
        StageType type = GameLogic.Singleton.PlayingStageData.GetStageType();
        switch (type)
        {
            case StageType.Boss:
                // A boss stage ends either when the first HP value drops below zero or when the
                // boss state is Dead.
                if (GameLogic.Singleton.PlayingStageData.Boss.BossHp1 < 0) {
                    return true;
                }
                return (GameLogic.Singleton.PlayingStageData.Boss.State == BossState.Dead);

            case StageType.Normal:
            case StageType.Fish:
            case StageType.Gift:
                // Progress targets are matched by index against the stage definition's targets in
                // GlobalVars.CurStageData. Every target must be met, so an empty target list
                // counts as finished. Stage types not listed here return false.
                for (int i = 0; i < GameLogic.Singleton.PlayingStageData.CollectTargets.Count; ++i)
                {
                    if (GameLogic.Singleton.PlayingStageData.CollectTargets[i].CollectCount
                        < GlobalVars.CurStageData.CollectTargets[i].CollectCount)
                    {
                        return false;
                    }
                }
                return true;
        }
        return false;
    }


    /// <summary>
    /// Moves one cell per recursive call, and y decreases going up. For example, GoTo((3,4),
    /// EDir_UpRight, 2) goes to (4,3) and then to (5,2). An unlisted direction leaves the position
    /// unchanged. A negative step moves exactly one cell, because the recursion check fails at
    /// once.
    /// </summary>
    public static Position GoTo(Position pos, TDirection direction, int step)
    {
        if (step == 0) { return pos; }

        int x = pos.x;
        int y = pos.y;
        Position ret = new Position();

        switch (direction)
        {
            case TDirection.EDir_Up:
                y--;
                break;
            case TDirection.EDir_Right:
                x++;
                break;
            case TDirection.EDir_Left:
                x--;
                break;
            case TDirection.EDir_Down:
                y++;
                break;
            case TDirection.EDir_LeftUp:
                x--;
                y--;
                break;
            case TDirection.EDir_UpRight:
                x++;
                y--;
                break;
            case TDirection.EDir_DownRight:
                x++;
                y++;
                break;
            case TDirection.EDir_LeftDown:
                x--;
                y++;
                break;
        }
        ret.x = x;
        ret.y = y;

        if (step - 1 > 0)
        {
            return GoTo(ret, direction, step - 1);
        }

        return ret;
    }

    /// <summary>
    /// The order matters. With no active tutorial, or in challenge mode, the answer is always
    /// false. Developer mode then defers entirely to the UseFTUE flag. Otherwise a tutorial is
    /// needed only while the stage number exceeds the last stage whose tutorial was finished.
    /// </summary>
    public static bool CheckNeedFTUE()
    {
        if (FtueManager.Instance.CurrentFtue == null)
        {
            return false; ;
        }

        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            return false;
        }

        if (GlobalVars.DeveloperMode)
        {
            if (GlobalVars.UseFTUE)
                return true;
            return false;
        } 
        else if (LocalUser.Current.StageFTUEFinished >= GlobalVars.CurStageNum) {
            return false;
        }
        return true;
    }

    public static bool CheckLimit()
    {
        // Only stages that define a step limit can run out, and this fires when the remaining
        // count is exactly zero.
        if (GlobalVars.CurStageData.StepLimit > 0
            && GameLogic.Singleton.PlayingStageData.StepLimit == 0)
        {
            return true;
        }
        return false;
    }

    public static TSpecialBlock RandBomb()
    {
        // Unity's integer Random.Range excludes the maximum, so the result lies from Bomb up to
        // the value just before XBomb.
        TSpecialBlock ret = (TSpecialBlock)UnityEngine.Random.Range((int)TSpecialBlock.Bomb, (int)TSpecialBlock.XBomb);
        if (ret == TSpecialBlock.XBomb) { ret = TSpecialBlock.Bomb; } // Lock XBomb for this event
        return ret;
    }
    #endregion

    #region multicolor

    /// <summary>
    /// Cells that already have a fixed multicolor entry from the stage data keep it. Only unset
    /// cells get random colors.
    /// </summary>
    public static void InitMultiColor()
    {
        StageData data = GameLogic.Singleton.PlayingStageData;
        int[,] powerDown = data.PowerDownData;
        int multicolorPower = PowerDownEnum.MultiColor.ToInt();
        for (int i = 0; i < BlockCountX; ++i)
        {
            for (int j = 0; j < BlockCountY; ++j)
            {
                if (powerDown[i, j] == multicolorPower)
                {
                    if (data.FixedMultiBlock == null ||
                        data.FixedMultiBlock[i, j] == null)
                    {
                        InitMultiBlock(i, j);
                    }
                }
            }
        }
    }

    public static void InitMultiBlock(int x, int y)
    {
        StageData data = GameLogic.Singleton.PlayingStageData;
        // The grid is allocated lazily on first use and then shared by later calls.
        if (data.FixedMultiBlock == null)
        {
            data.FixedMultiBlock = new StageBlockMulti[BlockCountX, BlockCountY];
        }
        StageBlockMulti newBlock = new StageBlockMulti();

        HashSet<TBlockColor> colors = new HashSet<TBlockColor>();

        // Up to 15 random draws are made to reach three distinct colors, and repeated draws are
        // ignored by the set.
        for (int i = 0; colors.Count < 3 && i < 15; ++i)
        {
            TBlockColor color = GameLogic.Singleton.GetRandomColor();
            if (!colors.Contains(color))
            {
                colors.Add(color);
            }
        }

        // If the draws fall short, the set is filled in a fixed order. With no color weights, that
        // order runs from Red through the color values below 6. With weights, it follows
        // ColorWeightValues. If every source runs out, the block ends up with fewer than three
        // colors.
        if (data.ColorWeights.Count == 0)
        {
            for (TBlockColor color = TBlockColor.Red; (int)color < 6 && colors.Count < 3; ++color)
            {
                if (!colors.Contains(color))
                {
                    colors.Add(color);
                }
            }
        }
        else
        {
            for (int i = 0; i < data.ColorWeightValues.Count && colors.Count < 3; ++i)
            {
                if (!colors.Contains(data.ColorWeightValues[i]))
                {
                    colors.Add(data.ColorWeightValues[i]);
                }
            }
        }
        newBlock.colors = new List<TBlockColor>();
        // The list order follows the HashSet's enumeration, which is not guaranteed to match the
        // order colors were added.
        foreach (TBlockColor color in colors)
        {
            newBlock.colors.Add(color);
        }
        data.FixedMultiBlock[x, y] = newBlock;
    }
    #endregion

    #region special

    public static bool IsBombSpecial(TSpecialBlock special)
    {
        // Depends on the bomb specials being contiguous in the enum between Bomb and XBomb.
        if (special >= TSpecialBlock.Bomb && special <= TSpecialBlock.XBomb) { return true; }

        return false;
    }

    public static bool CanSpecialExchange(TSpecialBlock b1, TSpecialBlock b2)
    {
        // The && binds tighter than ||, so either block being an EatAColor not flagged in
        // GamePool.CanNotExchangeSpecial allows the swap. Otherwise both blocks must be bombs.
        if (b1 == TSpecialBlock.EatAColor && !GamePool.CanNotExchangeSpecial[(int)b1] ||
            b2 == TSpecialBlock.EatAColor && !GamePool.CanNotExchangeSpecial[(int)b2]) { return true; }

        if (IsBombSpecial(b1) && IsBombSpecial(b2)) { return true; }

        return false;
    }
    #endregion
}
