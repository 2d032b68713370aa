/*
 * Describes a rectangular board region by its start cell and size, and Refresh rebuilds
 * LeftUpsideBlock from scratch with the packed positions of the region's cells still covered by
 * jelly, double jelly, a big block, cream, chocolate or any stone level on the stage being played,
 * so it needs GameLogic's playing stage data to be loaded first.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class BearData {
    public Position Range;
    public Position StartPos;
    public int BearSize;

    [JsonIgnore]
    public bool IsUse;

    public List<int> LeftUpsideBlock;

    [JsonIgnore]
    public bool IsCollect;

    public BearData() {
        this.LeftUpsideBlock = new List<int>();
    }

    public void Refresh() {
        LeftUpsideBlock.Clear();
        StageData stageData = GameLogic.Singleton.PlayingStageData;
        // Bounds are inclusive: StartPos.x 2 with Range.x 3 visits columns 2, 3 and 4, and a zero
        // range visits nothing.
        for (int x = StartPos.x; x <= StartPos.x + Range.x - 1; x++) {
            for (int y = StartPos.y; y <= StartPos.y + Range.y - 1; y++) {
                int powerDown = stageData.PowerDownData[x, y];
                bool covered = stageData.CheckGridFlag(x, y, GridFlag.Jelly)
                    || stageData.CheckGridFlag(x, y, GridFlag.JellyDouble)
                    || powerDown == TypeExtend.ToInt(PowerDownEnum.BigBlock)
                    || powerDown == TypeExtend.ToInt(PowerDownEnum.Cream1)
                    || powerDown == TypeExtend.ToInt(PowerDownEnum.Chocolate1)
                    || powerDown == TypeExtend.ToInt(PowerDownEnum.Chocolate2)
                    || (powerDown >= TypeExtend.ToInt(PowerDownEnum.Stone1) && powerDown <= TypeExtend.ToInt(PowerDownEnum.Stone6));
                if (covered) {
                    LeftUpsideBlock.Add(Position.ToInt(x, y));
                }
            }
        }
    }
}
