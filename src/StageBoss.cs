/*
 * Holds a stage boss's configured stats and skill setup, read from JSON, next to JsonIgnore fields
 * that track runtime state, cooldowns, step ranges and the power-downs a skill changes blocks
 * into. The constructor creates ChangToPowerDown empty so it is never null after construction.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class StageBoss {
    public int BossId;
    public int BossHp;
    public int SkillDmg;
    public int MegrimDmg;
    public int SkillStep;
    public string Effect;

    [JsonIgnore]
    public int SkillStepCD;

    [JsonIgnore]
    public int SkillDmgCD;

    [JsonIgnore]
    public BossState State;

    [JsonIgnore]
    public int Start;

    [JsonIgnore]
    public int End;

    [JsonIgnore]
    public int ChangeBlockCount;

    [JsonIgnore]
    public TBlockColor EffectColor;

    [JsonIgnore]
    public List<PowerDownEnum> ChangToPowerDown;

    [JsonIgnore]
    public PowerDownEnum UsePowerDown;

    [JsonIgnore]
    public int DmgInStep;

    [JsonIgnore]
    public int LastStateChangeLeftStep;

    public BossSkillType SkillType;

    [JsonIgnore]
    public int BossHp1;

    public StageBoss() {
        ChangToPowerDown = new List<PowerDownEnum>();
    }
}
