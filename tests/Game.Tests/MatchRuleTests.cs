using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The board's rules, played in this process through the game's own start and the player's swipes:
/// four in a row makes a piece that eats its column, four in a column one that eats its row, where
/// the swiped piece lands.
/// </summary>
public class MatchRuleTests
{
    [Fact]
    public void FourInALineMakesALineEaterAtTheSwipedPiece()
    {
        string save = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", save);
        try
        {
            Player.Reset();
            Host.Program.LoadScene();
            foreach (string command in GameRun.Script(GameRun.WinFirstStage, "click UIFTUE/NextBtn", "frames 50", "click UIStageInfo/PlayBtn", "frames 150"))
            {
                Host.Program.Execute(command);
            }

            // The known moves of stage 2 are played until the board offers four in a line.
            string[] moves =
            {
                "Block(3,1) down", "Block(4,1) down", "Block(2,0) down", "Block(4,0) down", "Block(0,0) down",
                "Block(2,0) right", "Block(1,0) down", "Block(3,0) down", "Block(1,0) right", "Block(1,0) down",
            };
            Position from = Position.UnAvailablePos;
            Position to = Position.UnAvailablePos;
            bool inRow = false;
            foreach (string move in moves)
            {
                if (FindSwapMakingFour(out from, out to, out inRow))
                {
                    break;
                }
                Host.Program.Execute("swipe " + move);
                Host.Program.Execute("frames 80");
            }
            Assert.True(from.IsAvailable());
            string direction = to.x > from.x ? "right" : to.x < from.x ? "left" : to.y > from.y ? "down" : "up";
            Assert.Equal("", Host.Program.Execute("swipe Block(" + from.x + "," + from.y + ") " + direction));
            Host.Program.Execute("frames 80");

            // The new piece stays in the swiped piece's column (pieces it stood on may have gone).
            TSpecialBlock made = TSpecialBlock.Normal;
            for (int y = 0; y < GameUtil.BlockCountY; y++)
            {
                CapBlock block = GameLogic.Singleton.GetBlock(new Position(to.x, y));
                if (block != null && block.special != TSpecialBlock.Normal && (inRow ? y == to.y : y >= to.y))
                {
                    made = block.special;
                }
            }
            Assert.Equal(inRow ? TSpecialBlock.EatLineDir1 : TSpecialBlock.EatLineDir0, made);
        }
        finally
        {
            if (Directory.Exists(save))
            {
                Directory.Delete(save, true);
            }
        }
    }

    /// <summary>
    /// A swap of two plain neighbours after which the piece moved to `to` stands in a line of exactly
    /// four of its colour and in no crossing line of three, and the other piece matches nothing.
    /// </summary>
    static bool FindSwapMakingFour(out Position from, out Position to, out bool inRow)
    {
        for (int y = 0; y < GameUtil.BlockCountY; y++)
        {
            for (int x = 0; x < GameUtil.BlockCountX; x++)
            {
                foreach (Position other in new Position[] { new Position(x + 1, y), new Position(x - 1, y), new Position(x, y + 1), new Position(x, y - 1) })
                {
                    Position a = new Position(x, y);
                    Position b = other;
                    TBlockColor moved = ColorAt(a);
                    if (moved == TBlockColor.None || ColorAt(b) == TBlockColor.None)
                    {
                        continue;
                    }
                    Func<int, int, TBlockColor> after = (cx, cy) =>
                    {
                        Position p = new Position(cx, cy);
                        return p.Equals(b) ? moved : p.Equals(a) ? ColorAt(b) : ColorAt(p);
                    };
                    from = a;
                    to = b;
                    int left = 0;
                    while (after(to.x - left - 1, to.y) == moved) left++;
                    int right = 0;
                    while (after(to.x + right + 1, to.y) == moved) right++;
                    int up = 0;
                    while (after(to.x, to.y - up - 1) == moved) up++;
                    int down = 0;
                    while (after(to.x, to.y + down + 1) == moved) down++;
                    int row = left + right + 1;
                    int column = up + down + 1;
                    if (((row == 4 && column < 3) || (column == 4 && row < 3)) && !OtherPieceMatches(after, from))
                    {
                        inRow = row == 4;
                        return true;
                    }
                }
            }
        }
        from = Position.UnAvailablePos;
        to = Position.UnAvailablePos;
        inRow = false;
        return false;
    }

    static bool OtherPieceMatches(Func<int, int, TBlockColor> after, Position p)
    {
        TBlockColor color = after(p.x, p.y);
        int row = 1;
        for (int i = 1; after(p.x - i, p.y) == color; i++) row++;
        for (int i = 1; after(p.x + i, p.y) == color; i++) row++;
        int column = 1;
        for (int i = 1; after(p.x, p.y - i) == color; i++) column++;
        for (int i = 1; after(p.x, p.y + i) == color; i++) column++;
        return row >= 3 || column >= 3;
    }

    static TBlockColor ColorAt(Position p)
    {
        CapBlock block = GameLogic.Singleton.GetBlock(p);
        if (block == null || !block.IsColorBlock() || block.special != TSpecialBlock.Normal)
        {
            return TBlockColor.None;
        }
        return block.color;
    }
}
